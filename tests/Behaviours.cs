/*
 * Drives the camera and player scripts through single engine frames, then checks where the camera
 * ends up and which player object gets renamed.
 */
using UnityEngine;
using Xunit;

// Runs scripts in the engine stand-in's frames, in process.
public class Behaviours
{
    [Fact]
    public void CameraStartsAtTheOffsetAndClosesPartOfTheGapToAMovingTarget()
    {
        var target = new GameObject("Target");
        var camera = new GameObject("Camera").AddComponent<CameraTargetSwitcher>();
        camera.target = target;
        StandIn.Frame(0.1f);
        // With the target at the origin, one frame puts the camera at that offset.
        Assert.Equal(new Vector3(0, 10, -10), camera.transform.position);

        target.transform.position = new Vector3(10, 0, 0);
        StandIn.Frame(0.1f);
        // 3.5 is 35 percent of the 10-unit gap, checked to three decimals.
        Assert.Equal(3.5f, camera.transform.position.x, 3);
    }

    [Fact]
    public void OnlyTheOwnedCopyIsNamedLocalPlayerPrefab()
    {
        var owned = new GameObject("Player").AddComponent<PlayerMovementController>();
        var other = new GameObject("Player").AddComponent<PlayerMovementController>();
        owned.hasAuthority = true;
        StandIn.Frame(0.02f);
        Assert.Equal("LocalPlayerPrefab", owned.gameObject.name);
        Assert.Equal("Player", other.gameObject.name);
    }
}
