/*
 * The game's jobs through its own LoadContent, Draw, entities, players and HUD, as the running
 * game joins them.
 */
using System;
using System.Linq;
using LastMinuteGame.Core;
using LastMinuteGame.Core.Animation;
using LastMinuteGame.Game;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Physics;
using MapPipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace LastMinuteGame.Tests
{
    /// <summary>An item that is not Food.</summary>
    class Crumb : ItemData { }

    /// <summary>
    /// Shares the one GameFixture, and so one running game, with JobTests. xUnit runs a
    /// collection's tests one at a time, so each test must leave players, selections, minigames and
    /// trap counts as later tests expect to find them.
    /// </summary>
    [Collection("game")]
    public class GameTests
    {
        readonly GameFixture fixture;
        TestGame Game => fixture.Game;

        /// <summary>
        /// xUnit hands every test class of the collection the same fixture instance, and Game is
        /// read through it on each use.
        /// </summary>
        public GameTests(GameFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Puts a player straight onto a tile's world position, bypassing movement and collision.
        /// The offset is applied to both the Transform and the collider because the collider holds
        /// its own boxes and the physics checks compare only those; moving the Transform alone
        /// would leave the boxes on the old tile.
        /// </summary>
        internal static void Teleport(Player player, Point tile)
        {
            var offset = tile.ToWorld() - player.Transform.Position;
            player.Transform.Position += offset;
            player.Collider.Move(offset);
        }

        /// <summary>
        /// Only reads the map and players, so it holds in any order as long as the other tests
        /// leave tiles, statics and clips as loaded.
        /// </summary>
        [Fact]
        public void LoadContentBuildsPlayersMapAndKitchenProps()
        {
            fixture.Run(() => {
                Assert.Equal(2, Game.Players.Count);
                Assert.All(Game.Players, p => Assert.Equal(7, p.Clips.Count));
                Assert.Equal(10, Game.Map.Width);
                Assert.NotNull(Game.Map.Tiles[new Point(2, 2)].Static);
                Assert.Null(Game.Map.Tiles[new Point(2, 3)].Static);
                Assert.IsType<Kitchen>(Game.Map.Tiles[new Point(3, 7)].Dynamic);
                Assert.IsType<Kitchen>(Game.Map.Tiles[new Point(20, 7)].Dynamic);
                Assert.IsType<FoodDisposer>(Game.Map.Tiles[new Point(8, -1)].Dynamic);
                Assert.IsType<FoodDisposer>(Game.Map.Tiles[new Point(15, -1)].Dynamic);
                Assert.Equal("Mirror", Game.Map.Tiles[new Point(22, 7)].Static.Name);
            });
        }

        /// <summary>
        /// Builds a second GameMap, 12 by 8 with one table on (2, 5), beside the game's own. Every
        /// model argument is the floor model because only positions are checked. Each wall and
        /// corner piece must map back through ToTile to the tile that holds it, so no piece lands
        /// on a neighbour's tile.
        /// </summary>
        [Fact]
        public void AWiderMapPutsEveryWallAndCornerOnItsOwnTile()
        {
            fixture.Run(() => {
                var model = Game.Map.Tiles[new Point(0, 0)].Floor.Model;
                var map = new GameMap(Game, new MapData { Width = 12, Height = 8, Tables = new[] { Tuple.Create(2, 5) } },
                    model, model, model, model, model, model);
                foreach (var tile in map.Tiles.Values)
                    foreach (var piece in new[] { tile.Wall, tile.Corner }.Where(e => e != null))
                        Assert.Equal(tile.Position, piece.Transform.Position.ToTile());
                Assert.All(new[] { 11, 16, 27 }, x => Assert.NotNull(map.Tiles[new Point(x, 0)].Corner));
            });
        }

        /// <summary>
        /// Mean perceived brightness of the back buffer on the 0..255 scale, using the Rec. 709
        /// luma weights: an all-white frame gives 255 and an all-black one 0. The frame must
        /// already be drawn, since GetBackBufferData reads what is there.
        /// </summary>
        static float AverageLuminance(GraphicsDevice device)
        {
            var pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(pixels);
            return (float)pixels.Average(c => 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B);
        }

        /// <summary>
        /// Switches to day and night through StateGame.Day and Night directly instead of waiting
        /// out a round timer, drawing one frame after each; the day frame must average above 20 and
        /// the night frame must be darker.
        /// </summary>
        [Fact]
        public void DayAndNightFramesDrawTheLitScene()
        {
            fixture.Run(() => {
                var logic = Game.GameLogic;
                logic.StateGame.Start();
                logic.State = GameState.PlayingDay;
                logic.StateGame.Day(true, false);
                // RunOneFrame takes the switch to day through the game's own Update before the
                // measured DrawFrame.
                Game.RunOneFrame();
                Game.DrawFrame();
                float day = AverageLuminance(Game.GraphicsDevice);

                logic.StateGame.Night(true, true);
                logic.State = GameState.PlayingNight;
                Game.DrawFrame();
                float night = AverageLuminance(Game.GraphicsDevice);

                // In a perspective matrix built as MonoGame's CreatePerspectiveFieldOfView builds
                // it, M11 is M22 divided by the aspect ratio, so M22 / M11 gives the ratio back;
                // each camera's must match its viewport's to three decimals, about 1.778 for a
                // 16:9 viewport.
                Assert.All(Game.Cameras, c => Assert.Equal(c.Viewport.AspectRatio, c.Projection.M22 / c.Projection.M11, 3));
                Assert.True(day > 20, $"day frame is dark: {day}");
                Assert.True(night < day, $"night {night} is not darker than day {day}");
            });
        }

        /// <summary>
        /// Saves the first camera's position and view, aims it at the mirror's face, draws, and
        /// compares the colour seen in the mirror with the floor's and the sky's.
        /// </summary>
        [Fact]
        public void MirrorReflectsTheKitchenFloorNotTheSky()
        {
            fixture.Run(() => {
                var logic = Game.GameLogic;
                logic.State = GameState.PlayingDay;
                var cam = Game.Cameras[0];
                var (position, view) = (cam.CameraPosition, cam.View);
                // Above and in front of the mirror on (1, 7), whose face looks along +z.
                cam.CameraPosition = new Vector3(10, 20, -45);
                cam.View = Matrix.CreateLookAt(cam.CameraPosition, new Vector3(10, 9, -73.6f), Vector3.Up);
                Game.DrawFrame();

                int width = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
                var pixels = new Color[width * Game.GraphicsDevice.PresentationParameters.BackBufferHeight];
                Game.GraphicsDevice.GetBackBufferData(pixels);
                // Projects a world point to screen coordinates with an identity world matrix and
                // reads that pixel from the row-major buffer at index y * width + x; with a
                // 1280-wide buffer, screen point (100, 2) is index 2660.
                Func<Vector3, Vector3> at = world => {
                    var s = cam.Viewport.Project(world, cam.Projection, cam.View, Matrix.Identity);
                    return pixels[(int)s.Y * width + (int)s.X].ToVector3();
                };
                var mirror = at(new Vector3(10, 9, -73.6f));
                var floor = at(new Vector3(10, 0, -60));
                // The sky is sampled from row 5 in the viewport's middle column, near the top
                // edge, rather than projected. The camera is restored before the assertion, so a
                // failing check does not leave later tests looking through the moved camera.
                var sky = pixels[5 * width + cam.Viewport.Width / 2].ToVector3();
                (cam.CameraPosition, cam.View) = (position, view);
                Assert.True(Vector3.Distance(mirror, floor) < Vector3.Distance(mirror, sky),
                    $"mirror {mirror} is nearer the sky {sky} than the floor {floor}");
            });
        }

        /// <summary>
        /// A step over open floor must arrive in full, so the position is compared exactly. The
        /// table check only bounds X, since where short of the table the player stops is not fixed
        /// here.
        /// </summary>
        [Fact]
        public void WallsAndTablesStopAPlayerWhileOpenFloorDoesNot()
        {
            fixture.Run(() => {
                var player = Game.Players[0];
                Teleport(player, new Point(5, 2));
                player.Move(new Vector3(2, 0, 0));
                Assert.Equal(new Vector3(52, 0, -20), player.Transform.Position);

                // The table on (2, 2) stands in the way along -x.
                Teleport(player, new Point(4, 2));
                for (int i = 0; i < 20; i++)
                    player.Move(new Vector3(-1, 0, 0));
                Assert.True(player.Transform.Position.X > 25, $"walked into the table: {player.Transform.Position}");
            });
        }

        [Fact]
        public void TheFacedNeighbourIsSelectedAndATileHandsItsHighlightToItsItemAndBack()
        {
            fixture.Run(() => {
                // Facing 60 degrees east of north, the ray leaves the tile through its east edge
                // and crosses the north edge's line only beyond that edge.
                var player = Game.Players[0];
                Teleport(player, new Point(4, 3));
                player.Transform.Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.Pi * 2 / 3, 0, 0);
                // Move with a zero vector makes the player take SelectedTile from the new position
                // and rotation without moving.
                player.Move(Vector3.Zero);
                Assert.Same(Game.Map.Tiles[new Point(5, 3)], player.SelectedTile);
                // Cleared so the selection does not carry into later tests.
                player.SelectedTile.Selected = false;

                var mirror = Game.Map.Tiles[new Point(1, 7)];
                // With the tile selected, spawning an item onto it must pass the highlight to the
                // item and off the floor, and destroying the item must hand it back to the floor
                // but not to the Static mirror. The Crumb keeps the item from being Food.
                mirror.Selected = true;
                var item = new PickableItem(Game, new Transform(mirror.DynamicOrigin), Game.TriggerModel, new Crumb());
                Assert.True(mirror.SpawnDynamic(item));
                Assert.True(item.Selected);
                Assert.False(mirror.Floor.Selected);
                item.Update(TestGame.Elapsed(0.016));
                mirror.DestroyDynamic();
                Assert.True(mirror.Floor.Selected);
                Assert.False(mirror.Static.Selected);
                // Also reset for later tests.
                mirror.Selected = false;
            });
        }

        /// <summary>
        /// The oven on (3, 7) is reached from (3, 6), the tile in front of it, while (3, 4) is out
        /// of reach. Entering is noticed through the player's Move; leaving is noticed only when
        /// the oven's own Update runs, since the teleport away calls no Move.
        /// </summary>
        [Fact]
        public void StandingBeforeTheOvenEntersItsTriggerAndLeavingExitsIt()
        {
            fixture.Run(() => {
                var player = Game.Players[0];
                var oven = Game.Map.Tiles[new Point(3, 7)].Dynamic;
                Teleport(player, new Point(3, 4));
                player.Move(Vector3.Zero);
                Assert.DoesNotContain(player, oven.TriggerCallers);

                Teleport(player, new Point(3, 6));
                player.Move(Vector3.Zero);
                Assert.Contains(player, oven.TriggerCallers);

                Teleport(player, new Point(3, 4));
                oven.Update(TestGame.Elapsed(0.016));
                Assert.DoesNotContain(player, oven.TriggerCallers);
            });
        }

        /// <summary>
        /// In the night state, builds a trap on the player's own tile and uses it: the first user
        /// must enter its special trigger and get a ButtonsMinigame kit, a second user must not
        /// replace the kit, and once the first user is teleported away the trap's Update must drop
        /// him and the kit.
        /// </summary>
        [Fact]
        public void DefusingHoldsWhileThePlayerStaysAndIsAbandonedWhenHeLeaves()
        {
            fixture.Run(() => {
                Game.GameLogic.State = GameState.PlayingNight;
                var player = Game.Players[0];
                var tile = new Point(5, 4);
                Teleport(player, tile);
                var trap = new Trap(Game, new Transform(tile.ToWorld()), Game.TriggerModel,
                    new StunBehaviour(Game, 4, true), Game.TriggerModel, 80, true);

                trap.Use(player);
                trap.Update(TestGame.Elapsed(0.016));
                Assert.Contains(player, trap.SpecialTriggerCallers);
                var kit = Assert.IsType<ButtonsMinigame>(trap.DefuseKit);
                trap.Use(Game.Players[1]);
                Assert.Same(kit, trap.DefuseKit);

                Teleport(player, new Point(5, 1));
                trap.Update(TestGame.Elapsed(0.016));
                Assert.DoesNotContain(player, trap.SpecialTriggerCallers);
                Assert.Null(trap.DefuseKit);
                // Clears the game's minigames so the defuse kit is not counted by later tests that
                // expect exactly one minigame, as the cooking test does.
                Game.Minigames.Clear();
            });
        }

        /// <summary>
        /// Compares two poses by where they send the probe point (1, 2, 3), within 0.001, because
        /// exact Matrix equality would fail on tiny float rounding.
        /// </summary>
        static void AssertSamePose(Matrix expected, Matrix actual)
        {
            var probe = new Vector3(1, 2, 3);
            Assert.True(Vector3.Distance(Vector3.Transform(probe, expected), Vector3.Transform(probe, actual)) < 1e-3,
                $"pose {actual} differs from {expected}");
        }

        [Fact]
        public void LoopingClipWrapsAndOneShotClipGoesOnWithNextThenIdle()
        {
            fixture.Run(() => {
                var player = Game.Players[0];
                var upper = player.FindBone("Upper");
                var walking = player.Clips[(int)ClipID.Walking];
                var stun = player.Clips[(int)ClipID.TrapCatched];
                var idle = player.Clips[(int)ClipID.Idle];
                // Plays a clip without looping from its start, advances it by t seconds in one
                // Update and returns the Upper bone's animated transform.
                Func<AnimationAux.AnimationClip, double, Matrix> poseAt = (clip, t) => {
                    player.PlayClip(clip, false).Update(TestGame.Elapsed(t));
                    return upper.AnimatedTransform.Value;
                };
                var walkingQuarter = poseAt(walking, walking.Duration / 4);
                var idleQuarter = poseAt(idle, idle.Duration / 4);
                // The end pose must differ from the quarter pose, or the wrap check below could
                // pass with a clip that merely stopped at its end.
                Assert.NotEqual(poseAt(walking, walking.Duration), walkingQuarter);

                // Looping, 1.25 durations wrap to 0.25, so the pose must equal the quarter pose.
                player.PlayClip(walking, true).Update(TestGame.Elapsed(walking.Duration * 1.25));
                AssertSamePose(walkingQuarter, upper.AnimatedTransform.Value);

                // Stun is followed by walking, then idle. One update of stun.Duration plus a
                // quarter of walking lands a quarter into walking; three more quarters finish
                // walking, and 2.25 idle durations must land a quarter into idle, so idle loops:
                // with a 2 s idle, 4.5 s wraps to 0.5 s.
                var anim = player.PlayClip(stun, false, walking, idle);
                anim.Update(TestGame.Elapsed(stun.Duration + walking.Duration / 4));
                AssertSamePose(walkingQuarter, upper.AnimatedTransform.Value);
                anim.Update(TestGame.Elapsed(walking.Duration * 3 / 4));
                anim.Update(TestGame.Elapsed(idle.Duration * 2.25));
                AssertSamePose(idleQuarter, upper.AnimatedTransform.Value);
            });
        }

        /// <summary>
        /// Reads the top-left texel of a texture loaded through the game's ContentManager, to
        /// compare with what the HUD drew.
        /// </summary>
        Color FirstPixel(string texture)
        {
            var pixel = new Color[1];
            Game.Content.Load<Texture2D>(texture).GetData(0, new Rectangle(0, 0, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void HudIconShowsActiveTextureWithQuantityAndInactiveOrNothingWithout()
        {
            fixture.Run(() => {
                Game.GameLogic.State = GameState.PlayingDay;
                var player = Game.Players[0];
                var ui = Game.UiManager.PlayerInterfaces[0];
                var device = Game.GraphicsDevice;
                var batch = new SpriteBatch(device);
                var target = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
                // Updates the first player's interface, draws it alone into an off-screen target
                // cleared to black, and reads the one pixel at the slot's icon position; black
                // there means nothing was drawn on that pixel.
                Func<string, Color> colourAt = slot => {
                    ui.Update();
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    ui.Draw(batch);
                    device.SetRenderTarget(null);
                    var pos = ui.IconPosition[slot].ToPoint();
                    var pixel = new Color[1];
                    target.GetData(0, new Rectangle(pos.X, pos.Y, 1, 1), pixel, 0, 1);
                    return pixel[0];
                };

                // With traps left the framed icon is expected, with none the plain one, and
                // without items the food slot stays black. The count is set back to 2 at the end
                // for later tests.
                player.TrapsNumber[player.CurrentTrap] = 2;
                Assert.Equal(FirstPixel("icons/SlowTrapFramed128"), colourAt("currentTrap"));
                player.TrapsNumber[player.CurrentTrap] = 0;
                Assert.Equal(FirstPixel("icons/SlowTrap128"), colourAt("currentTrap"));
                player.Items.Clear();
                Assert.Equal(Color.Black, colourAt("foodCarried"));
                player.TrapsNumber[player.CurrentTrap] = 2;
            });
        }
    }
}
