// The laser: the committed shot, mirrors, prisms, pierce and limits, the preview contact, the fired sprite, Gun's debug keys.
using System.Collections.Generic;
using System.Linq;
using Client.Gameplay.Combat;
using Client.Gameplay.LaserSystem;
using GlassDefender.Example;
using RalriLio.Game.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace GlassDefender.Tests
{
    /// <summary>
    /// Most tests load the Core scene on a reset host, drive it with CommandShell text commands and
    /// read the beam from the visual's LineRenderers. The last debug-key test builds a bare Gun
    /// instead.
    /// </summary>
    public class LaserTests
    {
        [Fact]
        public void CommittedShotDamagesTheEnemyInTheAimAndThePreviewComesBack()
        {
            (CoreScene scene, CommandShell shell) = Start();
            // The default level starts with one enemy on the turret's aim line.
            Enemy enemy = Assert.Single(scene.Enemies);
            float damage = scene.Configuration.DefaultPlayer.LaserRules.Damage;
            // The shot passes the enemy's contact at 3.75 and runs 12 past the 0.45 start, to
            // 12.45. The enemy phase then moves the enemy one step, so the next preview stops at
            // 2.75.
            string ended = shell.Execute("end");

            Assert.Contains("laser shot path 0: (0.45, 0.00) -> (3.75, 0.00) -> (12.45, 0.00)", ended);
            // A single hit of the player's laser damage is expected.
            Assert.Equal(enemy.Stats.MaxHealth - damage, enemy.CurrentHealth);
            Assert.Contains("laser preview path 0: (0.45, 0.00) -> (2.75, 0.00)", shell.Execute("show"));
        }

        [Fact]
        public void TurretShowsTheFiredSpriteWhileTheShotIsVisibleAndIdleAfter()
        {
            (CoreScene scene, _) = Start();
            SpriteRenderer turret = scene.Player.GetComponent<SpriteRenderer>();
            Sprite idle = turret.sprite;
            // The fired sprite is a private field, read by reflection because the turret exposes
            // no other way to get it.
            Sprite fired = CoreScene.Get<Sprite>(scene.Player, "firedSprite");
            float visible = scene.Player.GetComponentInChildren<Gun>().ShotVisibleDuration;

            // The click runs the turn. Frames advance until the preview gives way to the shot,
            // capped at 60 so a stuck turn fails instead of hanging.
            Click(scene.EndTurnButton);
            for (int frame = 0; frame < 60 && scene.Beam.IsPreview; frame++)
            {
                UnityHost.RunFrame();
            }

            // 0.05 s before the visible time ends, the fired sprite and the shot lines must still
            // show; 0.1 s later both must be gone.
            UnityHost.RunSeconds(visible - 0.05f);
            Assert.Same(fired, turret.sprite);
            Assert.False(scene.Beam.IsPreview);
            Assert.NotEmpty(Drawn(scene));
            UnityHost.RunSeconds(0.1f);
            Assert.Same(idle, turret.sprite);
            Assert.Empty(Drawn(scene));
        }

        [Fact]
        public void MirrorBendsThePathByTheReflectionLaw()
        {
            (CoreScene scene, CommandShell shell) = Start();
            shell.Execute("place 0 6 2");
            // The mirror's turn is reported from 0 to 30 degrees, so the beam strikes it at an
            // angle and reflects at a measurable one.
            Assert.Contains("turned from 0 to 30", shell.Execute("rotate 6 2 30"));

            Vector3[] path = Assert.Single(Drawn(scene));
            // The three points are the start, the hit on the mirror and the end.
            Assert.Equal(3, path.Length);
            Mirror mirror = Object.FindFirstObjectByType<Mirror>();
            Vector2 normal = mirror.WorldNormal, tangent = new Vector2(-normal.y, normal.x);
            Vector2 incoming = (path[1] - path[0]).normalized, outgoing = (path[2] - path[1]).normalized;
            Assert.True(mirror.GetComponent<Collider2D>().OverlapPoint(path[1]));
            // Reflection law: the component along the normal flips sign and the tangent component
            // is kept, within 3 decimals.
            Assert.Equal(-Vector2.Dot(incoming, normal), Vector2.Dot(outgoing, normal), 3);
            Assert.Equal(Vector2.Dot(incoming, tangent), Vector2.Dot(outgoing, tangent), 3);
        }

        [Fact]
        public void PrismEndsTheBeamInsideItAndTwoPathsLeaveIt()
        {
            (CoreScene scene, CommandShell shell) = Start();
            shell.Execute("place 2 5 3");
            List<Vector3[]> paths = Drawn(scene);
            Collider2D prism = Object.FindFirstObjectByType<Prism>().GetComponent<Collider2D>();
            // The first path ends at the split point inside the prism, and the other two paths
            // both leave from that point.
            Assert.Equal(3, paths.Count);
            Vector2 split = paths[0][^1];
            Assert.True(prism.OverlapPoint(split));
            foreach (Vector3[] exit in paths.Skip(1))
            {
                // From the split to the prism's edge, then out: inside just before the edge, outside just after.
                Vector2 edge = exit[1], outward = (exit[2] - exit[1]).normalized;
                Assert.Equal(split, (Vector2)exit[0]);
                Assert.True(prism.OverlapPoint(edge - outward * 0.01f));
                Assert.False(prism.OverlapPoint(edge + outward * 0.01f));
            }

            // The two exit directions must differ by more than 10 degrees, so two overlapping
            // beams would fail.
            Assert.True(Vector2.Angle(paths[1][2] - paths[1][1], paths[2][2] - paths[2][1]) > 10f);
        }

        // One pierce per beam: the first enemy is passed, the beam stops at the second; a mirror's extra pierce reaches the third.
        [Theory]
        [InlineData(false, 1.95f)]
        [InlineData(true, 2.65f)]
        public void BeamPiercesOneEnemyAndAMirrorAddsOne(bool mirror, float stop)
        {
            (CoreScene scene, CommandShell shell) = Start();
            // Three enemies stand 0.7 apart from x = 1.5. With the mirror at 45 degrees the beam
            // turns upward, so the row is laid along y at the mirror's x of 1.93.
            Vector2 start = new Vector2(1.5f, 0f), step = new Vector2(0.7f, 0f);
            if (mirror)
            {
                shell.Execute("place 0 6 2");
                shell.Execute("rotate 6 2 45");
                (start, step) = (new Vector2(1.93f, 1.5f), new Vector2(0f, 0.7f));
            }

            Enemy[] row = Enumerable.Range(0, 3).Select(i => Spawn(scene, start + step * i)).ToArray();
            // One frame lets the preview follow the new enemies, and its end is read before END
            // TURN commits the shot.
            UnityHost.RunFrame();
            Vector3 end = Drawn(scene)[0][^1];
            shell.Execute("end");
            // Without the mirror, the beam passes the enemy at 1.5 and stops at the edge of the
            // one at 2.2. With the mirror's extra pierce, it passes two and stops at the one at
            // 2.9.
            Assert.Equal(stop, mirror ? end.y : end.x, 2);
            // Each enemy the shot touches drops from 2 to 1; without the mirror the third enemy is
            // never reached and keeps 2.
            Assert.Equal(new[] { 1f, 1f, mirror ? 1f : 2f }, row.Select(e => e.CurrentHealth));
        }

        // The player's LaserRules: maximum distance, interactions per beam (a mirror), beam paths (a prism's split).
        [Theory]
        [InlineData(3f, 8, 16, "", 3.45f)]
        [InlineData(12f, 0, 16, "place 0 6 2|rotate 6 2 45", 1.93f)]
        [InlineData(12f, 8, 1, "place 2 5 3", 0.8f)]
        public void BeamStopsAtItsRulesLimits(float distance, int interactions, int paths, string setup, float x)
        {
            (CoreScene scene, CommandShell shell) = Start();
            // The first three arguments are distance, interactions and paths, as the cases name
            // them. Distance 3 ends at 0.45 + 3 = 3.45; zero interactions stop the beam on the
            // mirror at 1.93; one path keeps only the beam that ends in the prism at 0.8.
            scene.Player.GetComponentInChildren<Gun>().ApplyRules(new LaserRules(distance, interactions, paths, 0.01f, 1f));
            // The setup commands are separated by '|'; an empty setup runs a single blank command.
            System.Array.ForEach(setup.Split('|'), line => shell.Execute(line));
            UnityHost.RunFrame();
            Vector3 end = Assert.Single(Drawn(scene))[^1];
            Assert.Equal(x, end.x, 2);
            Assert.Equal(0f, end.y, 2);
        }

        [Fact]
        public void PreviewTintsTheEnemyItTouchesAndReleasesItWhenTheAimLeaves()
        {
            (CoreScene scene, CommandShell shell) = Start();
            Enemy enemy = Assert.Single(scene.Enemies);
            SpriteRenderer sprite = enemy.GetComponent<SpriteRenderer>();
            // The preparation tint is a private field, read by reflection; the enemy in the aim
            // carries it right after load.
            Color tint = CoreScene.Get<Color>(enemy, "_preparationLaserColor");
            Assert.Equal(tint, sprite.color);
            // Aim turns relative to the current heading, so -30 brings the beam back onto the
            // enemy and the tint returns.
            shell.Execute("aim 30");
            Assert.Equal(Color.white, sprite.color);
            shell.Execute("aim -30");
            Assert.Equal(tint, sprite.color);
        }

        [Fact]
        public void CoreSceneTurnsGunDebugKeysOff()
        {
            (CoreScene scene, _) = Start();
            Enemy enemy = Assert.Single(scene.Enemies);
            // In the Core scene these keys must do nothing: the preview stays, the lines stay
            // drawn and the enemy keeps full health.
            Press(Key.Space);
            Press(Key.T);
            Assert.True(scene.Beam.IsPreview);
            Assert.NotEmpty(Drawn(scene));
            Assert.Equal(enemy.Stats.MaxHealth, enemy.CurrentHealth);
        }

        // A gun with its debug controls on (the default), aimed at a wall: Space fires a test shot, T toggles the preview.
        [Fact]
        public void GunDebugKeysFireATestShotAndToggleThePreview()
        {
            UnityHost.Reset();
            var gunObject = new GameObject("Gun");
            gunObject.AddComponent<Laser>();
            // The test expects Gun's object to carry a LaserBeamVisual once Gun is added, since it
            // fetches one without adding it.
            var gun = gunObject.AddComponent<Gun>();
            var beam = gunObject.GetComponent<LaserBeamVisual>();
            // The default 1-unit box centred at x = 3 has its near face at 2.5, where the test
            // shot must end.
            new GameObject("Wall").AddComponent<BoxCollider2D>().transform.position = new Vector3(3f, 0f, 0f);
            UnityHost.RunFrame();
            Assert.True(beam.IsPreview);
            Press(Key.Space);
            Assert.False(beam.IsPreview);
            Assert.Equal(new Vector3(2.5f, 0f, 0f), Lines(beam).Single()[^1]);
            // T turns PreviewEnabled off while the test shot still shows. 2 seconds later the beam
            // is back in preview, and the test shot must not count as the turn's shot.
            Press(Key.T);
            Assert.False(gun.PreviewEnabled);
            UnityHost.RunSeconds(2f);
            Assert.True(beam.IsPreview);
            Assert.False(gun.HasFiredThisTurn);

            // The next T empties the lines and the one after brings back a single preview line, so
            // each T press flips the preview.
            Press(Key.T);
            Assert.Empty(Lines(beam));
            Press(Key.T);
            Assert.True(beam.IsPreview);
            Assert.Single(Lines(beam));
        }

        private static List<Vector3[]> Drawn(CoreScene scene) => Lines(scene.Beam);

        private static (CoreScene, CommandShell) Start()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            return (scene, new CommandShell(scene));
        }

        /// <summary>
        /// Configure is called so the added enemies carry the configured stats like the scene's own
        /// enemies.
        /// </summary>
        private static Enemy Spawn(CoreScene scene, Vector2 at)
        {
            Enemy enemy = Object.Instantiate(scene.Configuration.Enemy.Prefab, at, Quaternion.identity);
            enemy.Configure(scene.Configuration.Enemy);
            return enemy;
        }

        /// <summary>
        /// Each key press spans two frames, down then up, so the input sees a press and a separate
        /// release.
        /// </summary>
        private static void Press(Key key)
        {
            UnityHost.KeyDown(key);
            UnityHost.RunFrame();
            UnityHost.KeyUp(key);
            UnityHost.RunFrame();
        }

        /// <summary>
        /// OnPointerClick is called directly with the left button, because a Unity Button ignores
        /// clicks from other buttons.
        /// </summary>
        private static void Click(Button button) =>
            button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so hidden beam lines drop out
        /// of the result.
        /// </summary>
        private static List<Vector3[]> Lines(LaserBeamVisual beam) => beam.GetComponentsInChildren<LineRenderer>()
            .Select(line => Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray()).ToList();
    }
}
