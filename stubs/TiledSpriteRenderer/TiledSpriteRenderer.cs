// Stand-in for the TiledSpriteRenderer plug-in component: keeps its size, sprite, colour and sorting; draws nothing.
using UnityEngine;

public class TiledSpriteRenderer : MonoBehaviour
{
    public Vector2 size = Vector2.one;
    public Sprite sprite;
    public Color color = Color.white;
    public string sortingLayer = "Default";
    public int sortingOrder;
    public SpriteAlignment alignment = SpriteAlignment.Center;

    public void SetTiling(Vector2 size, Sprite sprite, SpriteAlignment alignment)
    {
        this.size = size;
        this.sprite = sprite;
        this.alignment = alignment;
    }
}
