/*
 * Moves the camera along z while panning is enabled and the button has been held for this frame
 * and the one before. It moves 0.01 per pixel of vertical motion, against the finger: dragging up
 * 100 pixels moves it back by 1. The first held frame only records the position.
 */
using UnityEngine;

public class CameraPan : MonoBehaviour
{
    public static CameraPan instance;

    bool panEnabled;
    bool wasHeld;
    Vector3 lastMousePosition;

    void Awake()
    {
        instance = this;
    }

    public void EnablePan()
    {
        panEnabled = true;
    }

    public void DisablePan()
    {
        panEnabled = false;
    }

    void Update()
    {
        if (panEnabled && wasHeld && Input.GetMouseButton(0))
        {
            // the road follows the finger: dragging up moves the camera back along it
            transform.position += Vector3.forward * (lastMousePosition.y - Input.mousePosition.y) * 0.01f;
        }

        wasHeld = Input.GetMouseButton(0);
        lastMousePosition = Input.mousePosition;
    }
}
