// Turning the turret and placed elements by pointer drag (DragRotationController) through the example's aim/rotate commands.
using System;
using System.Linq;
using Client.Gameplay.LaserSystem;
using GlassDefender.Example;
using RalriLio.Battle.Turns;
using RalriLio.Battlefield.Placement;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace GlassDefender.Tests
{
    /// <summary>
    /// Each test loads the example Core scene and drives it with CommandShell commands. It checks
    /// the text replies, the transforms, and the laser preview path lines that show prints.
    /// </summary>
    public class RotationTests
    {
        [Fact]
        public void AimDragTurnsTheTurretAndItsGunAndThePreviewLaserFollows()
        {
            (CoreScene scene, CommandShell shell) = Start();
            // The baseline preview leaves the turret along +x at 0.45. After aiming to 90, it is
            // expected to start at the same 0.45 offset, now along +y.
            Assert.Contains("laser preview path 0: (0.45, 0.00) -> (3.75, 0.00)", shell.Execute("show"));

            Assert.StartsWith("turret turned from 0 to 90 degrees\n", shell.Execute("aim 90"));
            string show = shell.Execute("show");

            Assert.Equal(90f, scene.Player.transform.eulerAngles.z, 2);
            // The Gun child is checked in world angles, so it must end at 90 together with the
            // turret root.
            Assert.Equal(90f, scene.Player.GetComponentInChildren<Gun>().transform.eulerAngles.z, 2);
            Assert.Contains("turret at (0.00, 0.00) aim 90 deg", show);
            Assert.Contains("laser preview path 0: (-0.00, 0.45) -> (-0.00, 12.45)\n", show);
        }

        [Fact]
        public void RotateTurnsThePlacedMirrorUnderThePointerAndNoOther()
        {
            (CoreScene scene, CommandShell shell) = Start();
            // The expected path below bends at x 1.93, next to the mirror on (6,2) at world (2,
            // 0). The mirror on (2,2) at (0, -1) is off the beam.
            shell.Execute("place 0 2 2");
            shell.Execute("place 1 6 2");
            // Particle counts are sampled before the turn, so rotation feedback shows as an
            // increase. The assertions rely on index 1 of the instance-id order being the mirror
            // on (6,2).
            ParticleSystem[] feedback = Visuals().Select(v => v.GetComponentInChildren<ParticleSystem>()).ToArray();
            int[] particlesBefore = feedback.Select(p => p.particleCount).ToArray();

            Assert.StartsWith("Mirror on (6,2) turned from 0 to 45 degrees\n[", shell.Execute("rotate 6 2 45"));
            string show = shell.Execute("show");

            Assert.Contains("Mirror on (2,2) at (0.00, -1.00) rotation 0 deg", show);
            Assert.Contains("Mirror on (6,2) at (2.00, 0.00) rotation 45 deg", show);
            Assert.Contains("laser preview path 0: (0.45, 0.00) -> (1.93, 0.00) -> (1.93, 10.52)\n", show);
            Assert.Equal(particlesBefore[0], feedback[0].particleCount);
            Assert.True(feedback[1].particleCount > particlesBefore[1], "the turned mirror plays its rotation feedback");
            // No mirror is placed on (6,2)'s mirror image (2,6), so this press turns nothing.
            Assert.StartsWith("nothing turned\n", shell.Execute("rotate 2 6 45"));
        }

        // A press picks one target: a collider under the pointer, else one within the 0.2 assist radius; the laser's
        // aim handle (0.25 around the first beam segment, up to the first mirror or prism) competes by priority, then distance.
        [Theory]
        [InlineData("", 0, "rotate 7 1 20", "turret")]                                     // on the first segment
        [InlineData("place 0 6 2|rotate 6 2 90", 0, "rotate 5 3 20", "turret")]           // before the mirror
        [InlineData("place 0 6 2|rotate 6 2 90", 0, "rotate 7 1 20", "nothing")]          // past the mirror
        [InlineData("aim -90", 0, "rotate 0 0 20", "turret")]                              // on the segment, down
        [InlineData("aim -90", 0, "rotate -2 -2 20", "nothing")]                           // same segment under the card panel
        [InlineData("place 0 2 2|rotate 2 2 90", 0, "rotate 1 1 20", "Mirror on (2,2)")]  // 0.1 past the mirror's end
        [InlineData("place 0 2 2", 0, "rotate 1 1 20", "nothing")]                         // 0.45 from the mirror
        [InlineData("place 0 6 2|rotate 6 2 90", 0, "rotate 6 2 20", "Mirror on (6,2)")]  // hit beats the handle's 0.05
        [InlineData("place 0 6 2|rotate 6 2 90", 1, "rotate 6 2 20", "turret")]           // higher priority wins
        public void PressPicksItsTargetBySelectionRules(string setup, int turretPriority, string press, string turned)
        {
            (CoreScene scene, CommandShell shell) = Start();
            // Setup commands are separated by '|'. Each one must reply with a success line, so a
            // broken setup fails here rather than showing up as a wrong target.
            foreach (string line in setup.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                Assert.Matches("^(placed|turret turned|Mirror on .* turned) ", shell.Execute(line));
            }

            // Priority is set after setup, so the aims and rotations in setup are unaffected. Only
            // the last row raises it, letting the turret beat the mirror hit under the press.
            CoreScene.Set(scene.Player, "selectionPriority", turretPriority);
            string[] lines = shell.Execute(press).Split('\n');

            Assert.StartsWith(turned + " turned", lines[0]);
            Assert.StartsWith("[", lines[1]);
        }

        // The swept angle times the sensitivity, negated when inverted, rounded to the snap step on release.
        [Theory]
        [InlineData(1f, false, 0f, 40f)]
        [InlineData(0.5f, false, 0f, 20f)]
        [InlineData(1f, true, 0f, 320f)]
        [InlineData(1f, false, 15f, 45f)]
        public void DragTurnsByTheSweptAngleAsTheElementAsks(float sensitivity, bool invert, float snap, float expected)
        {
            (CoreScene scene, CommandShell shell) = Start();
            // These fields are set on the turret before the drag, and snapOnRelease is switched on
            // only when a snap step is given.
            CoreScene.Set(scene.Player, "rotationSensitivity", sensitivity);
            CoreScene.Set(scene.Player, "invertDirection", invert);
            CoreScene.Set(scene.Player, "rotationSnapDegrees", snap);
            CoreScene.Set(scene.Player, "snapOnRelease", snap > 0f);

            shell.Execute("aim 40");

            // The rows work out as follows: 40 x 1 = 40, and 40 x 0.5 = 20. The inverted turn is
            // -40, which eulerAngles reports in 0..360 as 320. With a 15-degree snap, 40 / 15 ≈
            // 2.67 rounds to 3 steps, which is 45.
            Assert.Equal(expected, scene.Player.transform.eulerAngles.z, 2);
        }

        // On a collider child with its own pivot (the visual root), the drag and the release snap turn the pivot.
        [Fact]
        public void DragTurnsTheRotationPivotWhenOneIsSet()
        {
            (CoreScene _, CommandShell shell) = Start();
            shell.Execute("place 0 6 2");
            // Only one mirror is placed, so the first Mirror found is that one.
            Mirror mirror = UnityEngine.Object.FindFirstObjectByType<Mirror>();
            Transform root = Visuals()[0].transform;
            CoreScene.Set(mirror, "rotationPivot", root);
            CoreScene.Set(mirror, "rotationSnapDegrees", 15f);
            CoreScene.Set(mirror, "snapOnRelease", true);

            // The turn goes to the pivot, so the root ends on 40 snapped to 45, while the Mirror's
            // own transform keeps 0.
            shell.Execute("rotate 6 2 40");

            Assert.Equal(45f, root.localEulerAngles.z, 2);
            Assert.Equal(0f, mirror.transform.localEulerAngles.z, 2);
        }

        /// <summary>
        /// Only the Laser phase is listed. After End Turn, the test waits for that phase and then
        /// checks that neither the turret nor the placed mirror turns, and that the attempts leave
        /// the phase unchanged.
        /// </summary>
        [Theory]
        [InlineData(BattlePhase.Laser)]
        public void AfterEndTurnNoDragTurnsAnythingUntilTheNextPreparation(BattlePhase phase)
        {
            (CoreScene scene, CommandShell shell) = Start();
            shell.Execute("place 0 2 2");
            ClickEndTurn(scene);
            RunUntil(() => scene.Turns.Phase == phase);

            Assert.StartsWith("nothing turned\n", shell.Execute("aim 10"));
            Assert.StartsWith("nothing turned\n", shell.Execute("rotate 2 2 10"));
            Assert.Equal(phase, scene.Turns.Phase);

            RunUntil(() => scene.Turns.Phase == BattlePhase.Preparation);
            // Once the turn cycles back to Preparation, the mirror turns from 0, which shows the
            // refused drag left its rotation as it was.
            Assert.StartsWith("Mirror on (2,2) turned from 0 to 10 degrees\n", shell.Execute("rotate 2 2 10"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HoveringTheTurretTintsItsSpriteUntilThePointerLeavesOrPreparationEnds(bool endTurn)
        {
            (CoreScene scene, CommandShell _) = Start();
            SpriteRenderer sprite = scene.Player.GetComponent<SpriteRenderer>();
            // A known colour is set first, so the final check can tell the sprite went back to
            // this colour.
            sprite.color = new Color(0.3f, 0.6f, 0.9f, 1f);

            // The pointer is moved onto the turret's screen position, and one frame is run so the
            // hover can update.
            UnityHost.PointerMove(scene.Camera.WorldToScreenPoint(scene.Player.transform.position));
            UnityHost.RunFrame();
            Assert.Equal(new Color(1f, 0.85f, 0.2f, 1f), sprite.color);

            // Both ways out, ending Preparation or moving the pointer to an empty point at (-2,
            // 2), must restore the colour within one frame.
            if (endTurn)
            {
                ClickEndTurn(scene);
            }
            else
            {
                UnityHost.PointerMove(scene.Camera.WorldToScreenPoint(new Vector3(-2f, 2f, 0f)));
            }

            UnityHost.RunFrame();
            Assert.Equal(new Color(0.3f, 0.6f, 0.9f, 1f), sprite.color);
        }

        [Fact]
        public void HoveringAPlacedMirrorTintsItsGripWhileThePointerStays()
        {
            (CoreScene scene, CommandShell shell) = Start();
            shell.Execute("place 0 6 2");
            // The grip is found by its object name; Single fails if no child or more than one
            // child has that name.
            SpriteRenderer grip = Visuals()[0].GetComponentsInChildren<SpriteRenderer>().Single(r => r.name == "Rotation Grip");
            Color own = grip.color;

            UnityHost.PointerMove(scene.Camera.WorldToScreenPoint(scene.Battlefield.CellToWorld(new Vector2Int(6, 2))));
            UnityHost.RunFrames(10);
            Assert.Equal(new Color(1f, 0.85f, 0.2f, 1f), grip.color);

            UnityHost.PointerMove(scene.Camera.WorldToScreenPoint(new Vector3(-2f, 2f, 0f)));
            UnityHost.RunFrame();
            // Leaving restores the colour the grip had before the hover, read into own above.
            Assert.Equal(own, grip.color);
        }

        /// <summary>
        /// Every test starts from a reset host and a newly loaded scene wrapped in its own
        /// CommandShell.
        /// </summary>
        private static (CoreScene, CommandShell) Start()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            return (scene, new CommandShell(scene));
        }

        /// <summary>
        /// Only active visuals are returned, sorted by instance id, which is the order the
        /// index-based lookups in these tests rely on.
        /// </summary>
        private static PlacedOpticalVisual[] Visuals() =>
            UnityEngine.Object.FindObjectsByType<PlacedOpticalVisual>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);

        /// <summary>
        /// Calls the End Turn button's click handler directly with a left-button event, without
        /// going through a pointer raycast.
        /// </summary>
        private static void ClickEndTurn(CoreScene scene) =>
            scene.EndTurnButton.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>
        /// Runs at most 600 frames, stopping as soon as the condition holds. The final assert fails
        /// the test if the condition never became true.
        /// </summary>
        private static void RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 600 && !done(); frame++)
            {
                UnityHost.RunFrame();
            }

            Assert.True(done(), "the phase never came");
        }
    }
}
