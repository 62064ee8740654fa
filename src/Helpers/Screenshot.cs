using UnityEngine;

/// <summary>
/// Renders the camera off screen at a chosen resolution and field of view and saves a PNG.
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class Screenshot : MonoBehaviour 
{
    private Camera cameraOnThis;
    [SerializeField]
    private bool ShowScreenshotGUI = false;

    private Rect ScreenshotGUIRect = new Rect(  0,
                                                0,
                                                200, //These numbers are just enough to fit
                                                115);//all the elements in the gui

    [SerializeField]
    private int screenshotWidthPx = 1920;
    [SerializeField]
    private int screenshotHeightPx = 1080;
    [SerializeField]
    private float fov = 60.0f;
    [SerializeField]
    private RenderTextureFormat rendredFormat = RenderTextureFormat.Default;
    [SerializeField]
    private RenderTextureReadWrite rendredColourSpace;
    [SerializeField]
    private ScreenshotFormat screenshotFormat = ScreenshotFormat.RGBAFloat;
    /// <summary>
    /// Values mirror TextureFormat so the cast in TakeScreenshot is valid.
    /// </summary>
    private enum ScreenshotFormat
    {
        RGBA32 = (int)TextureFormat.RGBA32,
        ARGB32 = (int)TextureFormat.ARGB32,
        RGB24 = (int)TextureFormat.RGB24,
        RGBAHalf = (int)TextureFormat.RGBAHalf,
        RGBAFloat = (int)TextureFormat.RGBAFloat
    }


    private void Start ()
    {
        //Get camera component
        cameraOnThis = gameObject.GetComponent<Camera>();
    }
    
    void Update ()
    {
        //Opens or closes the settings window
        if (Input.GetButtonDown("Screenshot_Settings"))
        {
            ShowScreenshotGUI = !ShowScreenshotGUI;
        }
        
        //Takes screenshot
        if (Input.GetButtonDown("Screenshot"))
        {
            TakeScreenshot();
        }
    }


    //Our Gui event and window functions
    void OnGUI()
    {
        if (ShowScreenshotGUI)
        {
            // The returned rect is stored so the window keeps its position between frames.
            ScreenshotGUIRect = GUI.ModalWindow(0, ScreenshotGUIRect, ScreenshotGUI, "Screenshot Settings");
        }
    }


    void ScreenshotGUI(int windowID)
    {
       int updatedScreenshotWidthPx = 0;
       int updatedScreenshotHeightPx = 0;
       float updatedfov = 0;

        //Resolution label
        GUI.Label(new Rect(15, 25, 100, 20), "Resolution WxH");

        //Text Field for Width, Adjustment of width to minimum
        if (int.TryParse(GUI.TextField(new Rect(110, 25, 35, 20), screenshotWidthPx.ToString()),out updatedScreenshotWidthPx))
        {
            screenshotWidthPx = updatedScreenshotWidthPx;
            if (screenshotWidthPx < 1)
            {
                screenshotWidthPx = 1;
            }
        }
        
        //Text Field for height, Adjustment of height to minimum
        if (int.TryParse(GUI.TextField(new Rect(150, 25, 35, 20), screenshotHeightPx.ToString()),out updatedScreenshotHeightPx))
        {
            screenshotHeightPx = updatedScreenshotHeightPx;
            if (screenshotHeightPx < 1)
            {
                screenshotHeightPx = 1;
            }
        }
      
        //Text Field for Fov, Adjust to minimum and maximum value 
        if (float.TryParse(GUI.TextField(new Rect(110, 50, 75, 20), fov.ToString()), out updatedfov))
        {
            fov = updatedfov;
            if (fov < 1)
            {
                fov = 1;
            }
            else if (fov > 179)
            {
                fov = 179;
            }
        }
        
        //FOV label
        GUI.Label(new Rect(15, 50, 100, 20), "Field Of View");

        //button to take screenshot
        if (GUI.Button(new Rect(25, 75, 150, 30), "Take Screenshot"))
        {
            TakeScreenshot();
        }
    }


    //Where the magic happens
    void TakeScreenshot()
    {
        //Store current camera properties and active render texture 
        float previousAspect = cameraOnThis.aspect;
        // The camera's state is restored at the end so normal rendering continues unchanged.
        float previousFov = cameraOnThis.fieldOfView;
        RenderTexture previousCameraRenderTexture = cameraOnThis.targetTexture;
        RenderTexture previousActiveRenderTexture = RenderTexture.active;

        //Create a render texture
        RenderTexture renderedTexture = new RenderTexture(screenshotWidthPx, screenshotHeightPx, 24,rendredFormat, rendredColourSpace);
        renderedTexture.antiAliasing = 8;
        renderedTexture.filterMode = FilterMode.Trilinear;
        renderedTexture.anisoLevel = 16;
        renderedTexture.Create();

        //Create a Texture2D that we will copy the render texture into 
        Texture2D screenShotTexture = new Texture2D(screenshotWidthPx, screenshotHeightPx, (TextureFormat)screenshotFormat, false);
        screenShotTexture.anisoLevel = 16;
        screenShotTexture.filterMode = (FilterMode.Trilinear);

        //Update the aspect and target render texture on the camera and do a render
        cameraOnThis.aspect = (float)screenshotWidthPx / (float)screenshotHeightPx;
        cameraOnThis.fieldOfView = fov;
        cameraOnThis.targetTexture = renderedTexture;
        cameraOnThis.Render();

        //Copy the pixels from the rendered texture to the texture2D we created
        RenderTexture.active = renderedTexture;
        screenShotTexture.ReadPixels(new Rect(0, 0, screenshotWidthPx, screenshotHeightPx), 0, 0);
        screenShotTexture.Apply();

        //Encode the Texture2d to png and save it
        var screenshotPath = Application.dataPath + "/Screenshots/" + "Screenshot_" + System.DateTime.Now.ToFileTime() + ".png";
        System.IO.Directory.CreateDirectory(Application.dataPath + "/Screenshots/");
        System.IO.File.WriteAllBytes(screenshotPath, screenShotTexture.EncodeToPNG());
        Debug.Log("Screenshot Taken, Saved to " + screenshotPath);

        //Conserve Memory by destroying textures
        Texture2D.Destroy(screenShotTexture);
        RenderTexture.Destroy(renderedTexture);

        //Set previous camera values to continue as normal
        RenderTexture.active = previousActiveRenderTexture;
        cameraOnThis.targetTexture = previousCameraRenderTexture;
        cameraOnThis.aspect = previousAspect;
        cameraOnThis.fieldOfView = previousFov;
    }
}
