/*
 * Drives one player-controlled character each frame: reads movement and button input, moves it
 * with per-axis collision against the 3×3 block of tiles around it, and picks the adjacent tile it
 * faces for using, dropping food or placing traps. Effects from traps and other behaviours are
 * registered as Guid-keyed entries in modifier dictionaries; ParseModifiers folds them into flags
 * and capacity once per frame, while HandleMovement multiplies the speed factors straight in.
 * Carried food lives in a stack and can be dropped on the selected tile, scattered around the
 * player, handed back as a list or laid out on the nearest free tables. Setting CurrentState is
 * the single place that swaps animation clips.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Core.Animation;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LastMinuteGame.Game {
    /// <summary>
    /// A character bound to one PlayerIndex. Update runs movement, then input, then modifier
    /// parsing, so the flags used by movement and input in a frame are the ones computed in the
    /// previous frame.
    /// </summary>
    public class Player : AnimatedEntity {

        /// <summary>
        /// Only the CurrentState setter reacts to these values. Cooking blocks tile interaction in
        /// HandleInput, and Cooking and Defusing are not reset to Idle when the stick is released.
        /// </summary>
        public enum State {
            Idle,
            Moving,
            Stunned,
            Cooking,
            Defusing
        }

        #region Properties

        /// <summary>
        /// Remaining traps of each kind, indexed like Traps and TrapModels by CurrentTrap.
        /// HandleInput decrements an entry after each placement and refuses to place when it
        /// reaches 0.
        /// </summary>
        public List<int> TrapsNumber;

        /// <summary>
        /// Set by Move to the displacement actually applied after collision, not the requested one.
        /// </summary>
        protected Vector3 move;
        private State currentState;
        /// <summary>
        /// Recomputed on every moving frame from maxSpeed times every MaxSpeedModifiers factor, so
        /// it never carries a slowdown over from an earlier frame.
        /// </summary>
        private float currentMovementSpeed;
        /// <summary>
        /// Base speed read from the game settings in Init; modifiers never overwrite it.
        /// </summary>
        private float maxSpeed;
        public int TrapsPlaced;
        public int TrapsDefused;

        public Guid ID { get; private set; }

        /// <summary>
        /// Index into Traps, TrapModels and TrapsNumber, kept in 0..Traps.Count-1 by the select
        /// methods.
        /// </summary>
        public int CurrentTrap { get; protected set; }

        /// <summary>
        /// Derived value: 1 plus the sum of ItemsCapacityModifiers, floored at 0, rebuilt each
        /// frame by ParseModifiers.
        /// </summary>
        public int ItemsCapacity { get; protected set; }

        public int Points { get; set; }

        public int PointsCollectedThisTurn { get; set; }

        public int FoodStolenThisTurn { get; internal set; }

        public int FoodCookedThisTurn { get; internal set; }

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Like MovementLocked and MovingItemsLocked, true when any entry in its modifier
        /// dictionary is true; it is recomputed every frame, so setting it directly would not
        /// stick.
        /// </summary>
        public bool ImmuneToTraps { get; private set; }

        public bool MovementLocked { get; private set; }

        public bool MovingItemsLocked { get; private set; }

        public Model ColliderModel { get; set; }

        public Model FoodModel { get; set; }

        public List<Model> TrapModels { get; set; }

        /// <summary>
        /// Updated only by SelectTile, which runs at the end of Move, so the selection changes only
        /// on frames where the player moves.
        /// </summary>
        public Tile SelectedTile { get; private set; }

        public Tile CurrentTile {
            get {
                Tile tile;
                // TryGetValue leaves tile null when the position lies outside the map, so callers
                // must handle a null CurrentTile.
                LastMinuteGame.Map.Tiles.TryGetValue(Transform.Position.ToTile(), out tile);
                return tile;
            }
        }

        /// <summary>
        /// The current tile plus whichever of its eight neighbours exist, rebuilt on every access.
        /// When the player is off the map the list is empty, so Move finds nothing to collide with.
        /// </summary>
        public List<Tile> CollidableTiles {
            get {
                List<Tile> collidableTiles = new List<Tile>();

                if (CurrentTile != null) {
                    collidableTiles.Add(CurrentTile);

                    if (CurrentTile.North != null) collidableTiles.Add(CurrentTile.North);
                    if (CurrentTile.South != null) collidableTiles.Add(CurrentTile.South);
                    if (CurrentTile.East != null) collidableTiles.Add(CurrentTile.East);
                    if (CurrentTile.West != null) collidableTiles.Add(CurrentTile.West);
                    if (CurrentTile.NorthEast != null) collidableTiles.Add(CurrentTile.NorthEast);
                    if (CurrentTile.NorthWest != null) collidableTiles.Add(CurrentTile.NorthWest);
                    if (CurrentTile.SouthEast != null) collidableTiles.Add(CurrentTile.SouthEast);
                    if (CurrentTile.SouthWest != null) collidableTiles.Add(CurrentTile.SouthWest);
                }

                return collidableTiles;
            }
        }

        public State CurrentState {
            get { return currentState; }
            set {
                // Clips are swapped only when the state actually changes, so assigning the same
                // state every frame, as HandleMovement does, does not restart the animation.
                if (currentState != value) {
                    currentState = value;
                    switch (value) {
                        case State.Idle:
                            PlayClip(Clips[(int) ClipID.Idle], true);
                            animationPlayer.Speed = 1.0f;
                            break;
                        case State.Moving:
                            // Moving picks a day or night walk clip; in any other game state the
                            // running clip is left as it is.
                            if (LastMinuteGame.GameLogic.State == GameState.PlayingDay) {
                                StopClip();
                                PlayClip(Clips[(int) ClipID.WalkingDay], true);
                            }
                            else if (LastMinuteGame.GameLogic.State == GameState.PlayingNight) {
                                StopClip();
                                PlayClip(Clips[(int) ClipID.WalkingNight], true);
                            }
                            break;
                        case State.Stunned:
                            StopClip();
                            // The stun clip plays once, not looped, with Walking and Idle passed
                            // as further clips, and at 0.3 speed it plays slowly; it stays until
                            // another state is set.
                            PlayClip(Clips[(int) ClipID.TrapCatched], false, Clips[(int) ClipID.Walking], Clips[(int) ClipID.Idle]);
                            animationPlayer.Speed = 0.3f;
                            break;
                        case State.Cooking:
                            PlayClip(Clips[(int) ClipID.Cooking], true);
                            animationPlayer.Speed = 1.0f;
                            break;
                        case State.Defusing:
                            PlayClip(Clips[(int) ClipID.Defusing], false);
                            animationPlayer.Speed = 1.0f;
                            break;
                        default:
                            PlayClip(Clips[(int) ClipID.Idle], true);
                            animationPlayer.Speed = 1.0f;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Named behaviours currently attached to the player; ClearBehaviours empties it.
        /// </summary>
        public Dictionary<string, AbstractBehaviour> Behaviours { get; internal set; }

        /// <summary>
        /// Each modifier dictionary is keyed by the Guid of whatever applied the effect, so one
        /// source can set or remove its own entry without touching others.
        /// </summary>
        public Dictionary<Guid, bool> ImmuneToTrapsModifiers { get; internal set; } = new Dictionary<Guid, bool>();

        public Dictionary<Guid, int> ItemsCapacityModifiers { get; internal set; } = new Dictionary<Guid, int>();

        public Dictionary<Guid, float> MaxSpeedModifiers { get; internal set; } = new Dictionary<Guid, float>();

        public Dictionary<Guid, bool> MovementLockedModifiers { get; internal set; } = new Dictionary<Guid, bool>();

        public Dictionary<Guid, bool> MovingItemsLockedModifiers { get; internal set; } = new Dictionary<Guid, bool>();

        /// <summary>
        /// Carried food is last-in first-out: every drop pops the most recently added item.
        /// </summary>
        public Stack<ItemData> Items { get; internal set; }

        /// <summary>
        /// Template behaviours, one per trap kind. Placed traps receive a clone, so a template is
        /// never used on the field directly.
        /// </summary>
        public List<AbstractBehaviour> Traps { get; internal set; }

        #endregion

        public Player(LastMinuteGame game, Transform transform, Model model, PlayerIndex index, Model colliderModel = null)
        : base(game, transform, model) {
            // ColliderModel is assigned before CreateBoundingBox because the override reads it to
            // choose the collider.
            this.ColliderModel = colliderModel;
            PlayerIndex = index;
            this.CreateBoundingBox();
            Init();
        }

        /// <summary>
        /// Uses the dedicated collider model when one was passed in, otherwise falls back to the
        /// base entity's bounding box.
        /// </summary>
        public override void CreateBoundingBox() {
            if (ColliderModel != null) {
                Collider = new ColliderBox(ColliderModel, Transform, LastMinuteGame);
            }
            else {
                base.CreateBoundingBox();
            }
        }

        public override void Update(GameTime gameTime) {
            // Inactive players skip movement, input, modifier parsing and the base animation
            // update entirely.
            if (IsActive) {
                HandleMovement(gameTime);
                HandleInput();
                ParseModifiers();

                base.Update(gameTime);
            }
        }



        /// <summary>
        /// Detaches all behaviours and empties the immunity, capacity and speed modifier
        /// dictionaries; MovementLockedModifiers keeps only the pause lock, when PauseGuid names
        /// one, and MovingItemsLockedModifiers ends empty in every path.
        /// </summary>
        public void ClearBehaviours(Guid? PauseGuid) //first parameter created for pause implementation only
        {
            Behaviours.Clear();
            ImmuneToTrapsModifiers.Clear();
            ItemsCapacityModifiers.Clear();
            MaxSpeedModifiers.Clear();
            if (!PauseGuid.HasValue || !MovementLockedModifiers.ContainsKey(PauseGuid.Value))
                MovementLockedModifiers.Clear();
            else {
                var value = MovementLockedModifiers[PauseGuid.Value];
                MovementLockedModifiers.Clear();
                MovementLockedModifiers[PauseGuid.Value] = value;
            }
            MovingItemsLockedModifiers.Clear();
        }

        public void ForceDropItems() {
            if (Items != null) {
                // The candidate pool is the player's own tile and its existing neighbours, so at
                // most nine items can land.
                var _freeTilesPool = CollidableTiles;
                while (Items.Count > 0) {
                    // Tiles are taken from the pool in random order. A tile that cannot hold a
                    // dynamic entity is discarded without using up an item, and once the pool runs
                    // dry the loop stops, leaving any remaining items in the stack.
                    var freeTile = _freeTilesPool.RandomPop();
                    if (freeTile == null) break;
                    if (freeTile.CanSpawnDynamic) {
                        var transform = new Transform(freeTile.DynamicOrigin);
                        freeTile.SpawnDynamic(new PickableItem(LastMinuteGame, transform, FoodModel, Items.Pop()));
                    }
                }
            }
        }

        public void HandleInput() {
            // Trap cycling works in any state and on any frame, independent of tile selection.
            if (LastMinuteGame.Input.GetButtonPressedOnce(PlayerIndex, "NextTrap"))
                SelectNextTrap();

            if (LastMinuteGame.Input.GetButtonPressedOnce(PlayerIndex, "PreviousTrap"))
                SelectPreviousTrap();

            // Use and trap placement both need a selected tile and are blocked while cooking.
            // Because trap placement sits in the else-branch of the Use check, pressing both
            // buttons in one frame only performs Use.
            if (CurrentState != State.Cooking && SelectedTile != null) {
                if (LastMinuteGame.Input.GetButtonPressedOnce(PlayerIndex, "Use")) {
                    if (SelectedTile.CanUse) {
                        SelectedTile.Use(this);
                    }
                    else if (SelectedTile.CanSpawnDynamic && SelectedTile.Static != null && Items != null && Items.Count > 0) {
                        XACTSoundControler.SoundBank.PlayCue("Drop_food");
                        DropItem();
                    }
                }
                else if (LastMinuteGame.Input.GetButtonPressedOnce(PlayerIndex, "Trap") &&
                         LastMinuteGame.GameLogic.State == GameState.PlayingDay &&
                         SelectedTile.CanSpawnDynamic && SelectedTile.Static == null && TrapsNumber[CurrentTrap] > 0) {
                    // Traps can be placed only during the day, on a free tile with no static
                    // object, and only while the selected kind still has stock. The count is
                    // decremented after SetTrap has read CurrentTrap.
                    TrapsPlaced++;
                    XACTSoundControler.SoundBank.PlayCue("Trap_placed");
                    SetTrap();
                    TrapsNumber[CurrentTrap]--;
                }
            }
        }

        protected void HandleMovement(GameTime gameTime) {
            Vector3 movementDirection = Vector3.Zero;
            // The Z axis is taken from the inverted vertical input and X from the horizontal
            // input, so the stick maps onto the ground plane.
            movementDirection.Z = LastMinuteGame.Input.GetAxis(PlayerIndex, "InvertedVertical");
            movementDirection.X = LastMinuteGame.Input.GetAxis(PlayerIndex, "Horizontal");

            // Only vectors longer than 1 are normalized, so diagonals do not move faster while
            // partial stick deflection keeps its analog speed. For example, (1, 1) with length
            // 1.414 becomes (0.707, 0.707), while (0.5, 0) stays as it is.
            if (movementDirection.Length() > 1)
                movementDirection.Normalize();

            // While movement is locked, the input is ignored and the state is left unchanged, so a
            // stun clip keeps playing.
            if (!MovementLocked)
            {
                if (movementDirection != Vector3.Zero) {
                    soundControler.Play();
                    CurrentState = State.Moving;
                    currentMovementSpeed = maxSpeed;
                    // Speed factors multiply, so two 0.5 slowdowns give 0.25 × maxSpeed.
                    foreach (float multiplier in MaxSpeedModifiers.Values)
                        currentMovementSpeed *= multiplier;
                    if (LastMinuteGame.GameLogic.State == GameState.PlayingDay) {
                        Move(movementDirection * currentMovementSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (animationPlayer != null) {
                            // Walk playback speed follows actual speed. With full input and a
                            // current speed of 20, the day rate is 0.085 × 20 = 1.7.
                            animationPlayer.Speed = 0.085f * movementDirection.Length() * currentMovementSpeed;
                        }
                    }
                    else {
                        // Any state other than PlayingDay moves at 70% speed and drives the
                        // animation at 0.205 × length × speed × 0.7.
                        Move(movementDirection * currentMovementSpeed * 0.7f * (float) gameTime.ElapsedGameTime.TotalSeconds);
                        if (animationPlayer != null) {
                            animationPlayer.Speed = 0.205f * movementDirection.Length() * currentMovementSpeed * 0.7f;
                        }
                    }
                        

                    movementDirection.Normalize();
                    // Yaw comes from atan2(x, z): input (1, 0) aims at π/2 and (0, 1) at 0. The
                    // rotation moves 20% of the remaining way toward that target each frame, so
                    // turning is smoothed but depends on frame rate.
                    Transform.Rotation = Quaternion.Lerp(Transform.Rotation, Quaternion.CreateFromYawPitchRoll((float)Math.Atan2(movementDirection.X, movementDirection.Z), 0, 0), 0.2f);
                }
                else {
                    // Releasing the stick returns to Idle unless the player is cooking or
                    // defusing, which keeps those animations alive.
                    if (CurrentState != State.Cooking && CurrentState != State.Defusing) {
                        CurrentState = State.Idle;
                    }
                }
            }
            else
            {
                // A locked player's animation runs at normal speed instead of the walk-scaled
                // rate.
                animationPlayer.Speed = 1.0f;
            }
        }

        private void IlluminateSelectedItem() {
            var tile = SelectedTile;

            if (tile?.Dynamic != null) {
                var selected = tile.Dynamic;
                // Only pickable food and traps get highlighted; other dynamic entities on the
                // selected tile stay unmarked. SelectTile clears the previous highlight
                // beforehand.
                if (selected is PickableItem || selected is Trap)
                    SelectedTile.Dynamic.Selected = true;
            }
        }

        private void Init() {
            TrapsPlaced = 0;
            TrapsDefused = 0;

            // Each player gets a fresh Guid at construction.
            ID = Guid.NewGuid();
            Points = 0;
            ItemsCapacity = 1;
            ImmuneToTraps = false;
            MovementLocked = false;
            MovingItemsLocked = false;

            Behaviours = new Dictionary<string, AbstractBehaviour>();
            Items = new Stack<ItemData>();

            // Base speed comes from the game settings category rather than being fixed here.
            maxSpeed = Settings.Get<float>(SettingsCategory.Game, "MaxMovementSpeed");

            // All four trap templates share this effect length, except the slow trap, which lasts
            // twice as long and halves speed through its 0.5 factor.
            float effectLength = 4;
            Traps = new List<AbstractBehaviour>() {
                new StunBehaviour(LastMinuteGame, effectLength, true),
                new MaxSpeedBehaviour(LastMinuteGame, 2 * effectLength, 0.5f, true),
                new DropItemsAndLockMovingThemBehaviour(LastMinuteGame, effectLength, true),
                new TurnOffLightsBehaviour(LastMinuteGame, effectLength, true)
            };

            // Traps, TrapsNumber and TrapModels are parallel lists of four; adding a trap kind
            // means extending all three in the same order. Each kind starts with 2 charges.
            TrapsNumber = new List<int>() {2, 2, 2, 2};
            // Starts on the second entry, the speed-halving trap.
            CurrentTrap = 1;

            TrapModels = new List<Model>{
                LastMinuteGame.Content.Load<Model>(@"models/trap_stun"),
                LastMinuteGame.Content.Load<Model>(@"models/trap_slow"),
                LastMinuteGame.Content.Load<Model>(@"models/trap_dropItems"),
                LastMinuteGame.Content.Load<Model>(@"models/trap_lightoff")
            };

            FoodModel = LastMinuteGame.Content.Load<Model>(@"models/food/Croissant");

            soundControler.ChooseSound("Walking");

            PlayClip(Clips[(int) ClipID.Idle], true);
        }

        public void Move(Vector3 direction) {
            // Provisional value, replaced below with the real displacement once collisions are
            // resolved; it keeps this value when there is no collider.
            move = -direction;

            // Previous is saved before moving so the final displacement can be measured as
            // Position minus Previous.
            Transform.Previous = Transform.Position;
            Transform.Position += direction;
            if (Collider != null) {
                // Walls, corners, statics and dynamics on the nine surrounding tiles are the only
                // obstacles checked, which keeps the test local.
                List<Entity> collidableEntities = new List<Entity>();
                foreach (Tile tile in CollidableTiles) {
                    if (tile.Wall != null)
                        collidableEntities.Add(tile.Wall);
                    if (tile.Corner != null)
                        collidableEntities.Add(tile.Corner);
                    if (tile.Static != null)
                        collidableEntities.Add(tile.Static);
                    if (tile.Dynamic != null)
                        collidableEntities.Add(tile.Dynamic);
                }

                // X and Z are tested and undone separately, so a diagonal push into a wall is
                // cancelled only on the blocked axis and the player slides along it. The Y
                // component of direction is ignored here.
                Vector3 horizontalMovement = new Vector3(direction.X, 0, 0);
                Vector3 verticalMovement = new Vector3(0, 0, direction.Z);

                Collider.Move(horizontalMovement);
                if (PhysicsModule.CheckCollision(this, collidableEntities)) {
                    // The transform and the collider are rolled back by the same vector so they
                    // stay aligned.
                    Transform.Position -= horizontalMovement;
                    Collider.Move(-horizontalMovement);
                }
                Collider.Move(verticalMovement);

                if (PhysicsModule.CheckCollision(this, collidableEntities)) {
                    Transform.Position -= verticalMovement;
                    Collider.Move(-verticalMovement);
                }
                // After a blocked axis has been undone, move holds only the part of the step that
                // actually happened.
                move = Transform.Position - Transform.Previous;

                // Every dynamic entity nearby receives OnTrigger when the player overlaps its
                // trigger, and traps also get OnSpecial when their special trigger is hit.
                foreach (Tile tile in CollidableTiles.Where((v) => v.Dynamic != null)) {
                    if (PhysicsModule.CheckTrigger(this, tile.Dynamic))
                        tile.Dynamic.OnTrigger(this);

                    if (tile.Dynamic is Trap trap && PhysicsModule.CheckSpecialTrigger(trap, this))
                        trap.OnSpecial(this);
                }
                // Selection and highlight are refreshed only after a movement step that has a
                // collider.
                SelectTile();
                IlluminateSelectedItem();
            }
        }

        /// <summary>
        /// Rebuilds the derived flags and capacity from scratch every frame, so removing a
        /// dictionary entry clears its effect on the next update.
        /// </summary>
        private void ParseModifiers()
        {
            MovingItemsLocked = false;
            foreach (bool b in MovingItemsLockedModifiers.Values)
                MovingItemsLocked |= b;

            ImmuneToTraps = false;
            foreach (bool b in ImmuneToTrapsModifiers.Values)
                ImmuneToTraps |= b;

            MovementLocked = false;
            foreach (bool b in MovementLockedModifiers.Values)
                MovementLocked |= b;

            // Capacity is a base of 1 plus the summed modifiers and never drops below 0. For
            // example, modifiers of -1 and -1 give 1 - 2 = -1, which is clamped to 0.
            ItemsCapacity = 1;
            foreach (int i in ItemsCapacityModifiers.Values)
                ItemsCapacity += i;
            if (ItemsCapacity < 0)
                ItemsCapacity = 0;

            MovingItemsLocked = false;
            foreach (bool b in MovingItemsLockedModifiers.Values)
                MovingItemsLocked |= b;
        }

        public void SelectNextTrap() {
            // Wraps forward: with four traps, index 3 goes to 0.
            CurrentTrap = (CurrentTrap == Traps.Count - 1) ? 0 : CurrentTrap + 1;
        }

        public void SelectPreviousTrap() {
            // Wraps backward: index 0 goes to Traps.Count - 1, which is 3 here.
            CurrentTrap = (CurrentTrap == 0) ? Traps.Count - 1 : CurrentTrap - 1;
        }

        private void SelectTile() {
            if (SelectedTile != null) {
                // The old tile and its dynamic entity are unhighlighted first so that only one
                // tile is ever marked.
                SelectedTile.Selected = false;

                if (SelectedTile.Dynamic != null)
                    SelectedTile.Dynamic.Selected = false;
            }

            // Vector3.Forward rotated by the player's rotation and scaled by -20 gives a 20-unit
            // vector pointing the way the character faces, in the same direction as the movement
            // that set the yaw.
            Vector3 rotationVector = Vector3.Transform(Vector3.Forward, Matrix.CreateFromQuaternion(Transform.Rotation));
            rotationVector.Normalize();
            rotationVector *= -20;

            if (CurrentTile != null) {
                // Each side test intersects the facing ray with the 10-unit edge of that neighbour
                // nearest the player, starting at P1 and running along v. Sides are tried in the
                // order North, East, South, West, and the first hit wins.
                if (CurrentTile.North != null && CurrentTile.North.CanSelect) {
                    Vector3 P1 = CurrentTile.North.Position.ToWorld() + new Vector3(-5f, 0f, 5f);
                    Vector3 v = CurrentTile.North.Position.ToWorld() + new Vector3(5f, 0f, 5f) - P1;
                    Vector3 cross = Vector3.Cross(v, rotationVector);
                    // These are 2D cross products in the XZ plane, using only the Y components, to
                    // solve Position + u·rotationVector = P1 + t·v. Here u is the ray fraction,
                    // where 1 equals 20 units, and t is the position along the edge measured from
                    // P1.
                    float t = Vector3.Cross(Transform.Position - P1, rotationVector).Y / cross.Y;
                    float u = Vector3.Cross(Transform.Position - P1, v).Y / cross.Y;
                    // The crossing must fall on the edge itself, 0 < t <= 1, and lie within 20
                    // units ahead: a crossing 8 units away gives u = 0.4 and selects the tile,
                    // while one 25 units away gives u = 1.25 and does not.
                    if (t > 0 && t <= 1f && u >= 0f && u <= 1f) {
                        SelectedTile = CurrentTile.North;
                        SelectedTile.Selected = true;
                        return;
                    }
                }

                if (CurrentTile.East != null && CurrentTile.East.CanSelect) {
                    Vector3 P1 = CurrentTile.East.Position.ToWorld() + new Vector3(-5f, 0f, 5f);
                    Vector3 v = CurrentTile.East.Position.ToWorld() + new Vector3(-5f, 0f, -5f) - P1;
                    Vector3 cross = Vector3.Cross(v, rotationVector);
                    float t = Vector3.Cross(Transform.Position - P1, rotationVector).Y / cross.Y;
                    float u = Vector3.Cross(Transform.Position - P1, v).Y / cross.Y;
                    if (t > 0 && t <= 1f && u >= 0f && u <= 1f) {
                        SelectedTile = CurrentTile.East;
                        SelectedTile.Selected = true;
                        return;
                    }
                }

                if (CurrentTile.South != null && CurrentTile.South.CanSelect) {
                    Vector3 P1 = CurrentTile.South.Position.ToWorld() + new Vector3(5f, 0f, -5f);
                    Vector3 v = CurrentTile.South.Position.ToWorld() + new Vector3(-5f, 0, -5f) - P1;
                    Vector3 cross = Vector3.Cross(v, rotationVector);
                    float t = Vector3.Cross(Transform.Position - P1, rotationVector).Y / cross.Y;
                    float u = Vector3.Cross(Transform.Position - P1, v).Y / cross.Y;
                    if (t > 0 && t <= 1f && u >= 0f && u <= 1f) {
                        SelectedTile = CurrentTile.South;
                        SelectedTile.Selected = true;
                        return;
                    }
                }

                if (CurrentTile.West != null && CurrentTile.West.CanSelect) {
                    Vector3 P1 = CurrentTile.West.Position.ToWorld() + new Vector3(5f, 0f, -5f);
                    Vector3 v = CurrentTile.West.Position.ToWorld() + new Vector3(5f, 0f, 5f) - P1;
                    Vector3 cross = Vector3.Cross(v, rotationVector);
                    float t = Vector3.Cross(Transform.Position - P1, rotationVector).Y / cross.Y;
                    float u = Vector3.Cross(Transform.Position - P1, v).Y / cross.Y;
                    if (t > 0 && t <= 1f && u >= 0f && u <= 1f) {
                        SelectedTile = CurrentTile.West;
                        SelectedTile.Selected = true;
                        return;
                    }
                }

                // If no selectable neighbour is faced, the player's own tile is chosen when it can
                // be selected.
                if (CurrentTile.CanSelect) {
                    SelectedTile = CurrentTile;
                    SelectedTile.Selected = true;
                    return;
                }
            }


            // Reached when there is no current tile or nothing qualifies, so SelectedTile is null
            // and HandleInput does nothing.
            SelectedTile = null;
        }

        public void SetTrap() {
            // The placed trap gets a clone of the selected template behaviour and the matching
            // model, and is built from the selected tile's dynamic origin. Whether it arms
            // immediately comes from the game logic. Callers must ensure SelectedTile is set and
            // free, as HandleInput does.
            SelectedTile.SpawnDynamic(new Trap(LastMinuteGame, 
                    new Transform(SelectedTile.DynamicOrigin), 
                    TrapModels[CurrentTrap], 
                    (AbstractBehaviour)Traps[CurrentTrap].Clone(), 
                    LastMinuteGame.TriggerModel, 
                    80, 
                    LastMinuteGame.GameLogic.TrapsAreActiveImmediatly));
        }

        public void DropItem() {
            if (Items != null && Items.Count > 0) {
                // Pops the most recently carried item and puts it on the selected tile; the tile
                // checks are left to the caller.
                SelectedTile.SpawnDynamic(new PickableItem(LastMinuteGame, new Transform(SelectedTile.DynamicOrigin), FoodModel, Items.Pop()));
            }
        }

        /// <summary>
        /// Removes every carried item without spawning anything, returning them in pop order with
        /// the newest first, or an empty list when nothing is carried.
        /// </summary>
        public List<ItemData> DropAllFood()
        {
            List<ItemData> ret = new List<ItemData>();
            if (Items != null) {
                while (Items.Count > 0)
                    ret.Add(Items.Pop());
            }

            return ret;
        }

        /// <summary>
        /// Accepts only existing tiles whose static object is named "Table" and whose dynamic slot
        /// can hold an item and is currently empty.
        /// </summary>
        private bool checkTable(Tile tl) => tl != null && tl.CanSpawnDynamic && tl.Dynamic == null &&
                                            tl.Static != null && tl.Static.Name == "Table";

        private List<Tile> emptyTablesTiles {
            get {
                List<Tile> emptyTablesTiles = new List<Tile>();

                // Scans the eight neighbours first, then widens in groups of four more distant
                // tiles, continuing only while fewer free tables than carried items have been
                // found.
                if (CurrentTile != null) {
                    if (checkTable(CurrentTile.North))
                        emptyTablesTiles.Add(CurrentTile.North);
                    if (checkTable(CurrentTile.South))
                        emptyTablesTiles.Add(CurrentTile.South);
                    if (checkTable(CurrentTile.East))
                        emptyTablesTiles.Add(CurrentTile.East);
                    if (checkTable(CurrentTile.West))
                        emptyTablesTiles.Add(CurrentTile.West);
                    if (checkTable(CurrentTile.NorthEast))
                        emptyTablesTiles.Add(CurrentTile.NorthEast);
                    if (checkTable(CurrentTile.NorthWest))
                        emptyTablesTiles.Add(CurrentTile.NorthWest);
                    if (checkTable(CurrentTile.SouthEast))
                        emptyTablesTiles.Add(CurrentTile.SouthEast);
                    if (checkTable(CurrentTile.SouthWest))
                        emptyTablesTiles.Add(CurrentTile.SouthWest);

                    // lvl 2
                    if (emptyTablesTiles.Count < Items.Count) {
                        // Tiles further out are reached through chains of neighbours such as
                        // North.North.
                        if (checkTable(CurrentTile.North?.North))
                            emptyTablesTiles.Add(CurrentTile.North.North);
                        if (checkTable(CurrentTile.NorthEast?.North))
                            emptyTablesTiles.Add(CurrentTile.NorthEast.North);
                        if (checkTable(CurrentTile.NorthEast?.NorthEast))
                            emptyTablesTiles.Add(CurrentTile.NorthEast.NorthEast);
                        if (checkTable(CurrentTile.NorthEast?.East))
                            emptyTablesTiles.Add(CurrentTile.NorthEast.East);

                        // lvl 3
                        if (emptyTablesTiles.Count < Items.Count) {
                            if (checkTable(CurrentTile.East?.East))
                                emptyTablesTiles.Add(CurrentTile.East.East);
                            if (checkTable(CurrentTile.SouthEast?.East))
                                emptyTablesTiles.Add(CurrentTile.SouthEast.East);
                            if (checkTable(CurrentTile.SouthEast?.SouthEast))
                                emptyTablesTiles.Add(CurrentTile.SouthEast.SouthEast);
                            if (checkTable(CurrentTile.SouthEast?.South))
                                emptyTablesTiles.Add(CurrentTile.SouthEast.South);

                            //lvl 4
                            if (emptyTablesTiles.Count < Items.Count) {
                                if (checkTable(CurrentTile.South?.South))
                                    emptyTablesTiles.Add(CurrentTile.South.South);
                                if (checkTable(CurrentTile.SouthWest?.South))
                                    emptyTablesTiles.Add(CurrentTile.SouthWest.South);
                                if (checkTable(CurrentTile.SouthWest?.SouthWest))
                                    emptyTablesTiles.Add(CurrentTile.SouthWest.SouthWest);
                                if (checkTable(CurrentTile.SouthWest?.West))
                                    emptyTablesTiles.Add(CurrentTile.SouthWest.West);

                                //lvl 5
                                if (emptyTablesTiles.Count < Items.Count) {
                                    if (checkTable(CurrentTile.West?.West))
                                        emptyTablesTiles.Add(CurrentTile.West.West);
                                    if (checkTable(CurrentTile.NorthWest?.West))
                                        emptyTablesTiles.Add(CurrentTile.NorthWest.West);
                                    if (checkTable(CurrentTile.NorthWest?.NorthWest))
                                        emptyTablesTiles.Add(CurrentTile.NorthWest.NorthWest);
                                    if (checkTable(CurrentTile.NorthWest?.North))
                                        emptyTablesTiles.Add(CurrentTile.NorthWest.North);

                                    // last resort - remove food from tables
                                    if (emptyTablesTiles.Count < Items.Count) {
                                        // If even the widest search finds fewer free tables than
                                        // items, all carried food is removed from this player's
                                        // food-on-tables list and the stack is emptied, so this
                                        // getter can change Items as a side effect.
                                        foreach (Food food in Items) {
                                            if (PlayerIndex == PlayerIndex.One) {
                                                LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl1.Remove(food);
                                            }
                                            else {
                                                LastMinuteGame.GameLogic.StateGame.FoodOnTablesPl2.Remove(food);
                                            }
                                        }
                                        Items.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
                // Either holds at least Items.Count tiles, or Items has been emptied by the
                // fallback above.
                return emptyTablesTiles;
            }
        }

        public void DropToClosestTables() {
            if (Items != null && Items.Count > 0) {
                var _freeTilesPool = emptyTablesTiles;
                // Sorting by distance to each tile's dynamic origin fills the nearest tables
                // first. For example, with tables at 12, 7 and 15 units, the top item goes to the
                // one at 7.
                _freeTilesPool = _freeTilesPool.OrderBy((p) => Vector3.Distance(Transform.Position, p.DynamicOrigin)).ToList();
                var n = 0;
                while (Items.Count > 0) {
                    // n stays within the pool because emptyTablesTiles returns at least as many
                    // tiles as items, or clears the stack, in which case this loop never runs.
                    _freeTilesPool[n].SpawnDynamic(new PickableItem(LastMinuteGame, new Transform(_freeTilesPool[n].DynamicOrigin), FoodModel, Items.Pop()));
                    n++;
                }
            }
        }
    }
}
