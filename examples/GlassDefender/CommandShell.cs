// The player's hands on the Core scene: one typed command in, the printed text out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Client.Gameplay.Input;
using RalriLio.Battle.Turns;
using RalriLio.Battlefield;
using RalriLio.Battlefield.Placement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GlassDefender.Example
{
    /// <summary>
    /// Parses one typed line into a command word and numeric arguments, and drives the scene
    /// through the paths a player's input takes: card drag handlers, pointer moves and button
    /// clicks. Between those steps it advances frames with UnityHost, and it gathers its report in
    /// a buffer that Execute returns with the status line added.
    /// </summary>
    public sealed class CommandShell
    {
        /// <summary>
        /// Largest angle per pointer move in Turn, so a 90 degree turn is split into 18 steps.
        /// </summary>
        private const float StepDegrees = 5f;
        /// <summary>
        /// Distance in screen pixels between the pivot and the pointer while Turn circles it.
        /// </summary>
        private const float DragRadius = 90f;
        /// <summary>
        /// Number of OnDrag calls in Place; each one comes after a frame has run.
        /// </summary>
        private const int DragSteps = 6;
        /// <summary>
        /// Frame length used by End; its 60-second cap therefore allows about 3600 frames.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        /// <summary>
        /// The keys are the accepted commands, and each '&lt;' in a usage text counts one required
        /// argument, which Execute checks: 'place' needs exactly three, 'cards' none.
        /// </summary>
        private static readonly Dictionary<string, string> Usage = new Dictionary<string, string>
        {
            ["cards"] = "cards",
            ["place"] = "place <card> <col> <row>",
            ["rotate"] = "rotate <col> <row> <degrees>",
            ["aim"] = "aim <degrees>",
            ["end"] = "end",
            ["wait"] = "wait <seconds>",
            ["restart"] = "restart",
            ["show"] = "show"
        };

        private readonly CoreScene _scene;
        /// <summary>
        /// Report buffer shared by every command method, which write into it instead of returning
        /// text; it is cleared and read only in Execute.
        /// </summary>
        private readonly StringBuilder _out = new StringBuilder();

        public CommandShell(CoreScene scene)
        {
            _scene = scene;
            // Sets the culture of the current thread, so the 0.## and 0.00 formats below print a
            // dot whatever the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        // What the player reads on screen: the HUD label and the placement feedback label.
        public string Status() => $"[{_scene.Hud.text}] [{_scene.Feedback.text}]";

        /// <summary>
        /// A blank line gives an empty string; an unknown command or bad arguments give a one-line
        /// error and leave the scene untouched; otherwise the command's report followed by
        /// Status().
        /// </summary>
        public string Execute(string line)
        {
            // Splits on single spaces only and drops empty entries, so "place  0 2 3" still gives
            // four words, while a tab stays inside a word.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }

            // Commands match whatever their case, but the error below echoes the word as it was
            // typed.
            string command = words[0].ToLowerInvariant();
            if (!Usage.TryGetValue(command, out string usage))
            {
                return $"unknown command '{words[0]}'; commands: {string.Join(", ", Usage.Keys)}\n";
            }

            // A word that does not parse becomes NaN, so the IsFinite test rejects it together
            // with infinities: "aim x" gets the usage text.
            float[] args = words.Skip(1).Select(Number).ToArray();
            // For example "rotate 1 2" has two arguments where the usage has three '<', so it is
            // refused before anything runs.
            if (args.Length != usage.Count(c => c == '<') || args.Any(a => !float.IsFinite(a)))
            {
                return $"wrong arguments; usage: {usage}\n";
            }

            // Cleared only after validation has passed; the early returns above build their own
            // text.
            _out.Clear();
            try
            {
                Run(command, args);
            }
            catch (ArgumentException e)
            {
                // Any text the command had already written is discarded, and only the message is
                // returned; exceptions of other types reach the caller.
                return $"wrong argument: {e.Message}\n";
            }

            _out.AppendLine(Status());
            return _out.ToString();
        }

        /// <summary>
        /// Accepts signs, a decimal point and exponents such as "1e2" or ".5", but no thousands
        /// separators, so "1,5" gives NaN.
        /// </summary>
        private static float Number(string word) =>
            float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN;

        /// <summary>
        /// Execute has already matched args.Length to the usage, so every index used here exists.
        /// </summary>
        private void Run(string command, float[] args)
        {
            switch (command)
            {
                case "cards":
                    Cards();
                    break;
                case "place":
                    Place(Whole(args[0]), Whole(args[1]), Whole(args[2]));
                    break;
                case "rotate":
                    // Turns around the world point of a grid point, which Turn reaches by a
                    // pointer drag; the point may lie outside the board.
                    Turn(CellWorld(Whole(args[0]), Whole(args[1])), args[2]);
                    break;
                case "aim":
                    // Aiming is the same drag, pivoting on the turret's position.
                    Turn(_scene.Player.transform.position, args[0]);
                    break;
                case "end":
                    End();
                    break;
                case "wait":
                    // A negative time throws, and Execute reports it; zero is allowed.
                    UnityHost.RunSeconds(args[0] >= 0f ? args[0] : throw new ArgumentException("seconds cannot be negative"));
                    break;
                case "restart":
                    Click(_scene.RestartButton);
                    UnityHost.RunFrames(2);
                    _out.AppendLine($"restarted {_scene.Session.LevelDefinition.Id}");
                    break;
                case "show":
                    Show();
                    break;
            }
        }

        /// <summary>
        /// "3" or "3.0" gives 3, while 2.5 throws an ArgumentException, which Execute turns into a
        /// "wrong argument" line.
        /// </summary>
        private static int Whole(float value) =>
            value == Mathf.Round(value) ? (int)value : throw new ArgumentException($"{value} is not a whole number");

        /// <summary>
        /// Lists every card with the index that 'place' takes, hidden ones included; their labels
        /// are read by field name through CoreScene.Get.
        /// </summary>
        private void Cards()
        {
            OpticalInventoryCard[] cards = _scene.Cards;
            for (int i = 0; i < cards.Length; i++)
            {
                string name = CoreScene.Get<Text>(cards[i], "_nameLabel").text;
                string category = CoreScene.Get<Text>(cards[i], "_categoryLabel").text;
                _out.AppendLine($"card {i}: {name} {category} {(cards[i].gameObject.activeInHierarchy ? "shown" : "hidden")}");
            }
        }

        // Drags the card from its slot to the cell through its drag handlers, as the event system calls them.
        private void Place(int index, int col, int row)
        {
            OpticalInventoryCard[] cards = _scene.Cards;
            // The index must be in range and the card active in the hierarchy; otherwise Execute
            // reports "no shown card".
            if (index < 0 || index >= cards.Length || !cards[index].gameObject.activeInHierarchy)
            {
                throw new ArgumentException($"no shown card {index}");
            }

            OpticalInventoryCard card = cards[index];
            PreparationPlacementController placement = _scene.Placement;
            // Success is judged afterwards by PlacedCount growing past this value, not by anything
            // the drag handlers return.
            int placedBefore = placement.PlacedCount;
            var slot = (RectTransform)card.transform;
            // The pointer starts at the slot rect's centre after TransformPoint and ends at the
            // cell's screen point from the camera.
            Vector2 from = slot.TransformPoint(slot.rect.center);
            Vector2 to = _scene.Camera.WorldToScreenPoint(CellWorld(col, row));
            card.OnBeginDrag(Pointer(from));
            // If beginning the drag opened no interaction, no drag or end events are sent at all.
            if (!placement.HasActiveInteraction)
            {
                _out.AppendLine("the card does not move (placement is closed)");
                return;
            }

            // Moves the pointer in equal steps from the start to the target, one frame before
            // each; step 6 lands exactly on `to`.
            for (int step = 1; step <= DragSteps; step++)
            {
                UnityHost.RunFrame();
                card.OnDrag(Pointer(from + (to - from) * ((float)step / DragSteps)));
            }

            UnityHost.RunFrame();
            // Read after the last drag frame and before the release, so the report shows the
            // feedback while the card hovers over the cell.
            string dragging = _scene.Feedback.text;
            card.OnEndDrag(Pointer(to));
            // Half a second runs after the release before PlacedCount is compared.
            UnityHost.RunSeconds(0.5f);
            _out.AppendLine(placement.PlacedCount > placedBefore
                ? $"placed {card.Definition.DisplayName} on ({col},{row}); while dragging: {dragging}"
                : $"refused on ({col},{row}): {dragging}; the card went back");
        }

        /// <summary>
        /// A left-button event on the current EventSystem, with only its position and button set.
        /// </summary>
        private static PointerEventData Pointer(Vector2 position) =>
            new PointerEventData(EventSystem.current) { position = position, button = PointerEventData.InputButton.Left };

        // Any grid point, inside the board or not, in world space (CellToWorld for the board's cells).
        private Vector3 CellWorld(int col, int row)
        {
            IsometricBattlefield battlefield = _scene.Battlefield;
            return battlefield.PlacementRoot.TransformPoint(battlefield.Layout.GridPointToLocal(new Vector2(col, row)));
        }

        // Presses on the pivot, drags the pointer around it in small steps, releases; reports what turned.
        private void Turn(Vector3 pivot, float degrees)
        {
            // Snapshots every active rotatable and its z angle before the drag, so each one can be
            // compared with its own start afterwards; objects created during the drag are not
            // checked.
            DragRotatable[] rotatables = Object.FindObjectsByType<DragRotatable>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
            float[] before = rotatables.Select(r => r.transform.eulerAngles.z).ToArray();
            Vector2 center = _scene.Camera.WorldToScreenPoint(pivot);
            // The pointer is moved onto the pivot and a frame is run before the press, so the
            // press lands on the pivot.
            UnityHost.PointerMove(center);
            UnityHost.RunFrame();
            UnityHost.PointerDown();
            UnityHost.RunFrame();
            // Always at least one step: -12 degrees gives ceil(12 / 5) = 3 steps, and 0 degrees
            // gives 1.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(degrees) / StepDegrees));
            // The loop is inclusive, so it makes steps + 1 moves; the first is at angle 0,
            // DragRadius pixels along +x from the pivot, and the last is at exactly `degrees`.
            for (int step = 0; step <= steps; step++)
            {
                // With degrees = 12 and 3 steps, the pointer visits 0, 4, 8 and 12 degrees,
                // counter-clockwise from the screen x axis.
                float angle = degrees * step / steps * Mathf.Deg2Rad;
                UnityHost.PointerMove(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * DragRadius);
                UnityHost.RunFrame();
            }

            UnityHost.PointerUp();
            UnityHost.RunFrame();
            bool any = false;
            for (int i = 0; i < rotatables.Length; i++)
            {
                // Destroyed rotatables compare equal to null and are skipped; the difference is
                // wrapped into -180..180, so a turn from 350 to 10 gives Repeat(10 - 350 + 180,
                // 360) - 180 = 20, which counts as turned.
                if (rotatables[i] != null && Mathf.Abs(Mathf.Repeat(rotatables[i].transform.eulerAngles.z - before[i] + 180f, 360f) - 180f) > 0.01f)
                {
                    any = true;
                    _out.AppendLine($"{Describe(rotatables[i])} turned from {Angle(before[i])} to {Angle(rotatables[i].transform.eulerAngles.z)} degrees");
                }
            }

            if (!any)
            {
                _out.AppendLine("nothing turned");
            }
        }

        // Clicks END TURN, then runs frames until the next Preparation or the level's end, printing each new HUD.
        private void End()
        {
            Button button = _scene.EndTurnButton;
            // A button that cannot be pressed gets a message and no click.
            if (!button.IsInteractable())
            {
                _out.AppendLine("END TURN is not interactable");
                return;
            }

            IBattleTurnSystem turns = _scene.Turns;
            // The turn number and HUD text from before the click let the loop spot a new
            // Preparation phase and each HUD change.
            int turn = turns.TurnNumber;
            string hud = _scene.Hud.text;
            Click(button);
            bool shotShown = false;
            // Runs at most 60 simulated seconds; if no exit below is reached, only the HUD lines
            // collected so far are reported.
            for (float time = 0f; time < 60f; time += FrameTime)
            {
                UnityHost.RunFrame(FrameTime);
                if (_scene.Hud.text != hud)
                {
                    hud = _scene.Hud.text;
                    _out.AppendLine("  " + hud);
                }

                // Prints the laser's paths once, on the first frame the beam is not a preview;
                // Paths returns false while nothing is drawn, so the check repeats on later
                // frames.
                if (!shotShown && !_scene.Beam.IsPreview)
                {
                    shotShown = Paths("  ");
                }

                // Stops on Idle, on a finished level, or on a Preparation phase with a higher turn
                // number, after running one more frame.
                if (turns.Phase == BattlePhase.Idle || _scene.Session.Level.IsFinished
                    || (turns.Phase == BattlePhase.Preparation && turns.TurnNumber > turn))
                {
                    UnityHost.RunFrame(FrameTime);
                    return;
                }

                // Still in Preparation on the same turn once more than 0.1 s has passed means the
                // click did not start the turn.
                if (turns.Phase == BattlePhase.Preparation && time > 0.1f)
                {
                    _out.AppendLine("the turn did not end (a drag is still active or the gun cannot fire)");
                    return;
                }
            }
        }

        // A left click as the event system delivers it; the button itself checks that it is interactable.
        private static void Click(Button button) =>
            button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

        /// <summary>
        /// Prints the turret, the board, each active placed visual, each enemy and the laser, in
        /// that order.
        /// </summary>
        private void Show()
        {
            Transform turret = _scene.Player.transform;
            _out.AppendLine($"turret at {Point(turret.position)} aim {Angle(turret.eulerAngles.z)} deg, health {_scene.Health.CurrentHealth:0.##}/{_scene.Health.MaxHealth:0.##}");
            IsometricBattlefield battlefield = _scene.Battlefield;
            // A missing sprite leaves texture null, and the size then prints as empty text, giving
            // "sprite x px".
            Texture texture = battlefield.GetComponent<SpriteRenderer>().sprite?.texture;
            _out.AppendLine($"board {_scene.Session.LevelDefinition.Id}: {battlefield.Layout.Columns}x{battlefield.Layout.Rows} cells " +
                            $"of {battlefield.Layout.CellSize.x:0.##}x{battlefield.Layout.CellSize.y:0.##}, sprite {texture?.width}x{texture?.height} px");
            foreach (PlacedOpticalVisual visual in Object.FindObjectsByType<PlacedOpticalVisual>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID))
            {
                DragRotatable element = visual.GetComponentInChildren<DragRotatable>();
                _out.AppendLine($"{Describe(element)}{(visual.IsPreview ? " (preview)" : string.Empty)} at {Point(visual.transform.position)} " +
                                $"rotation {Angle(element.transform.eulerAngles.z)} deg");
            }

            foreach (Client.Gameplay.Combat.Enemy enemy in _scene.Enemies)
            {
                _out.AppendLine($"enemy on {Cell(enemy.transform.position)} at {Point(enemy.transform.position)} health {enemy.CurrentHealth:0.##}/{enemy.Stats.MaxHealth:0.##}");
            }

            // Paths has printed nothing when it returns false, so only this line describes the
            // laser.
            if (!Paths(string.Empty))
            {
                _out.AppendLine("laser: nothing drawn");
            }
        }

        // The laser's drawn lines (LaserBeamVisual's active LineRenderers); false when none is drawn.
        private bool Paths(string indent)
        {
            var beam = _scene.Beam;
            // Only active LineRenderers under the beam are returned, and their order gives the
            // path numbers i.
            LineRenderer[] lines = beam.GetComponentsInChildren<LineRenderer>();
            for (int i = 0; i < lines.Length; i++)
            {
                var points = Enumerable.Range(0, lines[i].positionCount).Select(p => Point(lines[i].GetPosition(p)));
                _out.AppendLine($"{indent}laser {(beam.IsPreview ? "preview" : "shot")} path {i}: {string.Join(" -> ", points)}");
            }

            return lines.Length > 0;
        }

        /// <summary>
        /// The turret reads "turret"; any other rotatable takes the name of the placed visual above
        /// it, or its own name, followed by its cell.
        /// </summary>
        private string Describe(DragRotatable rotatable)
        {
            if (rotatable == _scene.Player)
            {
                return "turret";
            }

            var visual = rotatable.GetComponentInParent<PlacedOpticalVisual>();
            return $"{(visual != null ? visual.name : rotatable.name)} on {Cell(rotatable.transform.position)}";
        }

        /// <summary>
        /// A world point outside the board reads "no cell".
        /// </summary>
        private string Cell(Vector3 world) =>
            _scene.Battlefield.TryWorldToCell(world, out Vector2Int cell) ? $"({cell.x},{cell.y})" : "no cell";

        /// <summary>
        /// Only x and y are printed, each with two decimals.
        /// </summary>
        private static string Point(Vector3 p) => $"({p.x:0.00}, {p.y:0.00})";

        // Rounded before wrapping, so 359.99 reads 0, not 360.
        private static string Angle(float degrees) => Mathf.Repeat(MathF.Round(degrees, 1), 360f).ToString("0.#");
    }
}
