using UnityEngine;

public class ResolutionUtil
{
    /// <summary>
    /// Makes the black backdrop camera that stands behind the UI cameras at the given depth.
    /// </summary>
    public static Camera CreateBlackCamera(int depth, bool enabled)
    {
        GameObject go = new GameObject("BlackCamera");
        Camera camera = go.AddComponent<Camera>();
        camera.depth = depth;
        camera.enabled = enabled;
        return camera;
    }

    /// <summary>
    /// Letterboxes the cameras' viewports to the design aspect and returns the height scale: below 1
    /// bars go above and below, above 1 they go left and right, 1 leaves the rects whole.
    /// </summary>
    public static float AdjuestCameraRect(Camera[] cameras, int designWidth, int designHeight)
    {
        float targetAspect = (float)designWidth / designHeight;
        float scaleHeight = ((float)Screen.width / Screen.height) / targetAspect;
        Rect rect = new Rect(0, 0, 1, 1);
        if (scaleHeight < 1)
        {
            rect = new Rect(0, (1 - scaleHeight) / 2, 1, scaleHeight);
        }
        else if (scaleHeight > 1)
        {
            float scaleWidth = 1 / scaleHeight;
            rect = new Rect((1 - scaleWidth) / 2, 0, scaleWidth, 1);
        }
        foreach (Camera camera in cameras)
        {
            camera.rect = rect;
        }
        return scaleHeight;
    }
}
