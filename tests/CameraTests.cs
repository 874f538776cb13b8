/*
 * Over 61 calls of Frame(0.5f), the camera's pitch and yaw must stay between 0 and 4, change by at
 * most 0.1 between readings, differ between the first and 31st readings, and match exactly between
 * the first and 61st.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CameraTests : GameTest {

    [Fact]
    public void CameraSwaysWithinNoiseStrengthAndLoopsEveryTrackTime() {
        List<Vector3> angles = new List<Vector3>();
        for (int i = 0; i < 61; i++) {
            Frame(0.5f);
            Vector3 angle = player.cameraController.cameraTransform.eulerAngles;
            Assert.InRange(angle.x, 0.0f, 4.0f);
            Assert.InRange(angle.y, 0.0f, 4.0f);
            if (i > 0) {
                // The loop joins up: no frame snaps, the wrap included.
                Assert.InRange(angle.x - angles[i - 1].x, -0.1f, 0.1f);
                Assert.InRange(angle.y - angles[i - 1].y, -0.1f, 0.1f);
            }
            angles.Add(angle);
        }
        Assert.NotEqual(angles[0].x, angles[30].x);
        Assert.NotEqual(angles[0].y, angles[30].y);
        Assert.Equal(angles[0], angles[60]);
    }
}
