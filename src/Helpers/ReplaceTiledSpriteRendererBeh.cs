/*
 * Converts every TiledSpriteRenderer in the open scene into a tiled SpriteRenderer. It copies
 * size, sprite, colour and sorting settings, removes the old renderer with its mesh components,
 * then adds and configures the new one.
 */
using UnityEngine;

public class ReplaceTiledSpriteRendererBeh : MonoBehaviour 
{
    private void Start()
    {

    }
    
    private void Update()
    {
    }
    
    public void ReplaceAllInScene()
    {
        //FIND ALL THE TILED SPRITES
        
        TiledSpriteRenderer[] tsrArr = FindObjectsOfType(typeof(TiledSpriteRenderer)) as TiledSpriteRenderer[];

        //SAVE THE OBJS
        //SAVE IN A VARIABLE THE SIZE
        //DELETE THE COMPONENT
        //ADD THE COMPONENT
        
        GameObject[] gameObjs = new GameObject[tsrArr.Length];

        for (int i = 0; i < tsrArr.Length; i++)
        {
            gameObjs[i] = tsrArr[i].gameObject;
        }


        for (int i = 0; i < gameObjs.Length; i++)
        {
            TiledSpriteRenderer thisRenderer = gameObjs[i].GetComponent<TiledSpriteRenderer>();
            
            Vector2 size = thisRenderer.size;
            Sprite sprite = thisRenderer.sprite;
            Color col = thisRenderer.color;
            string sortLayerName = thisRenderer.sortingLayer;
            int sortingOrder = thisRenderer.sortingOrder;
            
            // DestroyImmediate, not Destroy, is used because Destroy waits until the end of the
            // frame. Unity allows only one Renderer per GameObject, so adding the SpriteRenderer
            // would fail while the MeshRenderer remains.
            DestroyImmediate(thisRenderer);
            DestroyImmediate(gameObjs[i].GetComponent<MeshFilter>());
            DestroyImmediate(gameObjs[i].GetComponent<MeshRenderer>());
            
            SpriteRenderer newRenderer = gameObjs[i].AddComponent<SpriteRenderer>();

            // Tiled draw mode is set before size because size only takes effect in sliced or tiled
            // mode.
            newRenderer.drawMode = SpriteDrawMode.Tiled;
            newRenderer.sprite = sprite;
            newRenderer.color = col;
            newRenderer.sortingLayerName = sortLayerName;
            newRenderer.sortingOrder = sortingOrder;

            newRenderer.size = size;
        }
    }
}
