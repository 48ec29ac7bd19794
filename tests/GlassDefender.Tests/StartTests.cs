// Starting and restarting the Core scene through the example's scene builder and CoreInstaller.
using System;
using System.Linq;
using GlassDefender.Example;
using UnityEngine;
using Xunit;

namespace GlassDefender.Tests
{
    /// <summary>
    /// Each test resets the Unity host and loads the Core scene itself, so no state carries over
    /// between tests.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartPlaysTheDefaultLevelsFirstTurn()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            string cards = new CommandShell(scene).Execute("cards");

            Assert.Equal("T1 PREP · HP10 E1 K0", scene.Hud.text);
            Assert.Equal("DRAG A CARD ONTO THE GRID", scene.Feedback.text);
            // The two mirror cards and one prism card match the starting amounts 2 and 1 that the
            // restart test checks. The single enemy stands exactly on the world point of cell
            // (8,0).
            Assert.Equal(2, cards.Split('\n').Count(line => line.Contains("MIRROR REFLECTOR shown")));
            Assert.Single(cards.Split('\n'), line => line.Contains("PRISM SPLITTER shown"));
            Vector3 spawner = scene.Battlefield.CellToWorld(new Vector2Int(8, 0));
            Assert.Equal(spawner, Assert.Single(scene.Enemies).transform.position);
        }

        [Fact]
        public void RestartRebuildsTurnOneWithFullHealthAndTheStartingInventory()
        {
            UnityHost.Reset();
            CoreScene scene = CoreScene.Load();
            var shell = new CommandShell(scene);
            // end moves to turn 2 and a mirror is placed there, so restart has a changed turn, a
            // changed inventory and a changed board to undo.
            shell.Execute("end");
            Assert.Contains("placed Mirror", shell.Execute("place 0 2 2"));
            Assert.StartsWith("T2 PREP", scene.Hud.text);

            shell.Execute("restart");

            Assert.Equal("T1 PREP · HP10 E1 K0", scene.Hud.text);
            Assert.Equal(1, scene.Turns.TurnNumber);
            Assert.Equal(scene.Health.MaxHealth, scene.Health.CurrentHealth);
            Assert.Equal(new[] { 2, 1 }, scene.Session.Inventory.Items.Select(item => item.Amount));
            // After restart all three cards are active again, the board holds nothing, and one
            // enemy is back.
            Assert.Equal(3, scene.Cards.Count(card => card.gameObject.activeSelf));
            Assert.Equal(0, scene.Placement.PlacedCount);
            Assert.Single(scene.Enemies);
        }

        [Fact]
        public void UnknownLevelOverrideFailsWithTheGamesMessage()
        {
            UnityHost.Reset();
            // A level id that matches nothing makes Load throw InvalidOperationException, with the
            // id quoted in the message.
            var error = Assert.Throws<InvalidOperationException>(() => CoreScene.Load("level.nope"));
            Assert.Equal("Unknown level override 'level.nope'.", error.Message);
        }
    }
}
