using UnityEngine;

/// <summary>
/// Sways the camera by adding Perlin noise to its starting pitch and yaw. The phase loops every
/// trackTime seconds, running across the noise and back so that each loop ends where it started.
/// </summary>
public class CameraController : MonoBehaviour {

    public Transform cameraTransform;

    public float trackTime;
    public float noiseStrength;

    float trackDelta;

    Vector3 startAngles;

    void Awake() {
        startAngles = new Vector3(cameraTransform.eulerAngles.x, cameraTransform.eulerAngles.y, 0.0f);
    }

    void Update() {
        trackDelta += Time.deltaTime;
        if (trackDelta > trackTime) {
            // Subtracting instead of zeroing keeps the overshoot, so the loop period stays at
            // trackTime.
            trackDelta -= trackTime;
        }

        // X and Y sample different lines of the noise field, so pitch and yaw sway independently.
        float phase = Mathf.PingPong(2.0f * trackDelta / trackTime, 1.0f);
        float valX = Mathf.PerlinNoise(Mathf.Lerp(0.0f, 1.0f, phase), 0.5f);
        float valY = Mathf.PerlinNoise(0.5f, Mathf.Lerp(0.0f, 1.0f, phase));
        
        cameraTransform.eulerAngles = startAngles + new Vector3(valX * noiseStrength, valY * noiseStrength, 0.0f);
    }

}
