/*
 * Runs the split-screen game loop. It sets up a borderless full-display window, two cameras and
 * the render targets, then loads effects, lights, the map, both players and the fixed kitchen
 * props, using values read from Settings. Each Update advances tile dynamics, bonus spawners,
 * minigames, behaviours, players, input, UI, cameras and game logic in that order, and drops
 * finished items afterwards. Each Draw renders both halves into a half-float scene target,
 * tone-maps it with an exposure taken from the previous frame's brightness, optionally outlines
 * selected objects, then draws the UI for the current state. Mirror reflections use cube maps
 * captured once, on the first Draw, for each half by day and by night.
 */
using LastMinuteGame.Core;
using LastMinuteGame.Core.Effects;
using LastMinuteGame.Game;
using LastMinuteGame.Game.Behaviour;
using LastMinuteGame.GUI;
using LastMinuteGame.Physics;
using MapPipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace LastMinuteGame
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class LastMinuteGame : Microsoft.Xna.Framework.Game
    {
        #region fields
        /// <summary>
        /// Created in the constructor so the device is built with the preferred back buffer size
        /// and profile set there.
        /// </summary>
        GraphicsDeviceManager graphics;
        public Effects Effects;
        SpriteBatch spriteBatch;

        /// <summary>
        /// sceneRenderTarget holds the unresolved half-float scene; selectionRenderTarget is a
        /// full-size single-channel selection mask; selectionRenderTarget2 is a half-size pass over
        /// that mask; toneMappedRenderTarget holds the tone-mapped image and has a mip chain for
        /// exposure metering.
        /// </summary>
        RenderTarget2D sceneRenderTarget, selectionRenderTarget, selectionRenderTarget2, toneMappedRenderTarget;

        #region CubeMaps
        /// <summary>
        /// Cube maps are baked once, on the first Draw, because they need the map, lights and
        /// skybox that LoadContent creates.
        /// </summary>
        private bool hadDrawnCubeMaps = false;
        /// <summary>
        /// One reflection map per half (left is player one's kitchen, right is player two's) and
        /// per lighting mode; CubeMapSetUp chooses between them.
        /// </summary>
        RenderTargetCube leftDayCubeMap, rightDayCubeMap, leftNightCubeMap, rightNightCubeMap;
        #endregion
        #endregion

        public GameMap Map { get;  internal set; }
        public List<Camera> Cameras { get; set; }
        public BonusSpawner FirstPlayerBonusSpawner { get; internal set; }
        public BonusSpawner SecondPlayerBonusSpawner { get; internal set; }
        /// <summary>
        /// Ticked once per Update with its second argument false.
        /// </summary>
        public Cooldown SoundCooldown { get; internal set; } = new Cooldown(2.0f, false);
        public Logic GameLogic { get; set; }
        public List<Player> Players { get; set; }
        public Input Input {get;set;}
        public Model TriggerModel { get; protected set; }
        /// <summary>
        /// Only Gravity is configured here, from Settings, in LoadContent.
        /// </summary>
        public PhysicsModule Physics { get; internal set; } = new PhysicsModule();
        /// <summary>
        /// Minigames are updated each frame and removed once their State reaches Ended.
        /// </summary>
        public List<ButtonsMinigame> Minigames { get; internal set; } = new List<ButtonsMinigame>();
        /// <summary>
        /// Behaviours are updated each frame and removed once IsDestroyed is true.
        /// </summary>
        public List<AbstractBehaviour> Behaviours { get; internal set; } = new List<AbstractBehaviour>();
        public Lights Lights { get; set; }
        public Skybox Skybox { get; set; }

        #region ImagesSet
        public UiManager UiManager { get; private set; }
        Dictionary<string, Texture2D> IconTextures { get; set; }
        Dictionary<string, SpriteFont> Fonts { get; set; }
        #endregion

        /// <summary>
        /// Default used until LoadContent replaces it with the "Gamma" setting; F11 and F12 adjust
        /// it at runtime within 0.01 to 30.
        /// </summary>
        private float gamma = 2.2f;
        /// <summary>
        /// Multiplier passed to the HDR shader; during play Draw recomputes it every frame from the
        /// previous frame's average luminance.
        /// </summary>
        private float exposure = 1;
        /// <summary>
        /// True until the first non-menu Draw, when toneMappedRenderTarget has not yet been
        /// rendered and cannot be metered.
        /// </summary>
        private bool firstFrame = true;

        public LastMinuteGame() {
            // The back buffer takes the size of the current display mode, so with the borderless
            // window at the origin the game covers the whole screen.
            graphics = new GraphicsDeviceManager(this) {
                PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height,
                PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width,
                GraphicsProfile = GraphicsProfile.HiDef
            };
            // Pins the borderless window to the top-left corner so it lines up with the
            // display-sized back buffer.
            Window.Position = new Point(0, 0);
            Window.IsBorderless = true;

            Content.RootDirectory = "Content";
        }

        #region Initialize
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Read after the device exists; every camera and render target below is sized from
            // this back buffer.
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = GraphicsDevice.PresentationParameters.BackBufferHeight;

            Cameras = new List<Core.Camera>();
            // Camera i starts at x = i * 130 + 80, so camera 0 is at x 80 and camera 1 at x 210,
            // matching the 130-unit offset between the two halves of the map; the loop index is
            // cast to PlayerIndex.
            for (int i = 0; i < 2; i++) {
                Cameras.Add(new Core.Camera(new Vector3(i * 130 + 80, 25, 20), Vector3.Zero, 75f, width, height, (PlayerIndex)i));
            }

            // Half-float colour keeps values above 1 for the HDR pass, and the 24-bit depth buffer
            // serves the 3D scene drawn into it.
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, width, height, true, SurfaceFormat.HalfVector4, DepthFormat.Depth24);
            // Single-channel mask with no depth: only the selected objects are drawn into it, with
            // the depth test turned off.
            selectionRenderTarget = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Single, DepthFormat.None);
            // Half resolution, filled by the first outline pass from the full-size mask.
            selectionRenderTarget2 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Single, DepthFormat.None);
            // Receives the tone-mapped image; its mip chain lets FindAverage read the whole
            // picture's average from the smallest level.
            toneMappedRenderTarget = new RenderTarget2D(GraphicsDevice, width, height, true, SurfaceFormat.HalfVector4, DepthFormat.None);

            // Must exist before base.Initialize, because base.Initialize runs LoadContent, which
            // builds the UiManager from this sprite batch.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Initialised once here; DrawHDR and DrawOutline both render through this quad.
            FullScreenQuad.Init(graphics.GraphicsDevice);

            // Calls LoadContent, so everything LoadContent reads must already be set up above this
            // line.
            base.Initialize();
            // DesktopGL re-centres the window when the device takes the display-sized back
            // buffer, so the window is pinned to the top-left corner again.
            Window.Position = new Point(0, 0);
        }

        public void InitializeImages(ControllerType type) {
            // The controller type name is appended to the gamepad icon asset names, so each
            // ControllerType value needs its own set of button textures and its own
            // "images/GameControls" image.
            string str = type.ToString();
            // These keys are the names the UiManager uses to look up icons; renaming a key here
            // breaks that lookup.
            IconTextures = new Dictionary<string, Texture2D> {
                {"Use", Content.Load<Texture2D>("gamepadIcons/AButton" + str)},
                {"B",Content.Load<Texture2D>("gamepadIcons/BButton" + str) },
                {"X",Content.Load<Texture2D>("gamepadIcons/XButton" + str) },
                {"Y",Content.Load<Texture2D>("gamepadIcons/YButton" + str) },

                {"foodIcon", Content.Load<Texture2D>("icons/FoodIconFramed128") },
                { "foodCollectedThisTurnIcon",Content.Load<Texture2D>("icons/PointsDeltaIcon128") },
                { "pointsIcon",Content.Load<Texture2D>("icons/PointsIcon128") },
                {"stunTrapIconActive", Content.Load<Texture2D>("icons/StunTrapFramed128") },
                {"slowTrapIconActive",Content.Load<Texture2D>("icons/SlowTrapFramed128") },
                { "dropitemsTrapIconActive", Content.Load<Texture2D>("icons/DropitemsTrapFramed128") },
                { "lightoffTrapIconActive",  Content.Load<Texture2D>("icons/LightoffTrapFramed128") },

                { "stunTrapIconInactive", Content.Load<Texture2D>("icons/StunTrap128") },
                { "slowTrapIconInactive", Content.Load<Texture2D>("icons/SlowTrap128") },
                { "dropitemsTrapIconInactive",  Content.Load<Texture2D>("icons/DropitemsTrap128") },
                { "lightoffTrapIconInactive",  Content.Load<Texture2D>("icons/LightoffTrap128") },
               
                { "speedBonusIconActive", Content.Load<Texture2D>("icons/SpeedBonus") },
                { "maxCapacityBonusIconActive", Content.Load<Texture2D>("icons/MaxCapacityBonus") },
                { "noTrapsBonusIconActive", Content.Load<Texture2D>("icons/NoTrapsBonus") },
                { "additionalTrapBonusIconActive", Content.Load<Texture2D>("icons/AdditionalTrapBonus")}
            };

            Fonts = new Dictionary<string, SpriteFont> {
                { "testFont", Content.Load<SpriteFont>("TestFont")},
                { "spriteFont18", Content.Load<SpriteFont>("Apropal18Font") },
                { "menuSpriteFont36", Content.Load<SpriteFont>("Apropal36Font") },
                { "titleSpriteFont72",Content.Load<SpriteFont>("Zaklad72Font") }
            };

            // Creates a fresh UiManager on every call, so calling this again replaces any UI state
            // held by the previous one.
            UiManager = new UiManager(this, spriteBatch, Fonts, IconTextures, Content.Load<Texture2D>($"images/GameControls{str}"), Content.Load<Texture2D>("images/IntroScreen"), Content.Load<Texture2D>("images/RoundSummary"), Content.Load<Texture2D>("images/blackboard"), 0.8f);
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            //EFFECTS
            Effects.OutlineEffect = new OutlineEffect(Content.Load<Effect>("outlineShader"));
            // Loaded shaders are stored on Effects, where Draw, the skybox and the mirror model
            // later read them.
            Effects.HDR = Content.Load<Effect>("hdrShader");
            Effects.SkyboxEffect = Content.Load<Effect>("skyBoxShader");
            Effects.Mirror = Content.Load<Effect>("reflectShader");

            // Outline glow colour and a three-tap blur: BlurNumber must match the length of the
            // offset and weight arrays below.
            Effects.OutlineEffect.OutlineColor = Color.Aqua.ToVector3();
            Effects.OutlineEffect.BlurNumber = 3;
            // Each offset is paired with the weight at the same index, so both arrays must keep
            // the same length.
            Effects.OutlineEffect.BlurOffsets = new float[] {
                0.0f, 1.4092013f, 3.297938f,
            };
            Effects.OutlineEffect.BlurWeights = new float[] {
                0.198596f, 0.297416f, 0.093986f,
            };

            #region Skybox
            // Only the day skybox texture is loaded; the night scene is drawn without a skybox.
            TextureCube boxTexture = Content.Load<TextureCube>("Skybox/DAY");
            Skybox = new Skybox(Content.Load<Model>("cube"), boxTexture, Effects.SkyboxEffect);
            // 1024 pixels per face in half-float, so the baked reflections keep HDR values; the
            // small depth buffer is only used while they are captured.
            leftDayCubeMap = new RenderTargetCube(graphics.GraphicsDevice, 1024, false, SurfaceFormat.HalfVector4, DepthFormat.Depth16);
            rightDayCubeMap = new RenderTargetCube(graphics.GraphicsDevice, 1024, false, SurfaceFormat.HalfVector4, DepthFormat.Depth16);
            leftNightCubeMap = new RenderTargetCube(graphics.GraphicsDevice, 1024, false, SurfaceFormat.HalfVector4, DepthFormat.Depth16);
            rightNightCubeMap = new RenderTargetCube(graphics.GraphicsDevice, 1024, false, SurfaceFormat.HalfVector4, DepthFormat.Depth16);

            
            #endregion

            #region Lights
            // Sun is the light for player one's half and Sun2 for player two's, with identical
            // settings. The direction normalises (0, -sqrt 3, -1) to about (0, -0.866, -0.5),
            // which points down at 60 degrees from the horizontal.
            Lights = new Lights {

                Sun = new SunLight {
                    Color = Color.White,
                    Direction = Vector3.Normalize(-Vector3.Up * (float)Math.Sqrt(3) + Vector3.Forward),
                    Intensity = 0.4f
                },

                Sun2 = new SunLight {
                    Color = Color.White,
                    Direction = Vector3.Normalize(-Vector3.Up * (float)Math.Sqrt(3) + Vector3.Forward),
                    Intensity = 0.4f
                },

                PointLights1 = new List<PointLight> {
                    new PointLight {
                        // Four lights at the corners of the square x 20 to 80, z -20 to -60, at
                        // height 20, light player one's half.
                        Color = Color.Beige,
                        Position= new Vector3(20,20,-60),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight {
                        Color = Color.Beige,
                        Position= new Vector3(80,20,-20),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight {
                        Color = Color.Beige,
                        Position= new Vector3(80,20,-60),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight{
                        Color = Color.Beige,
                        Position= new Vector3(20,20,-20),
                        Intensity =1,
                        Radius = 50
                    }
                },
                PointLights2 = new List<PointLight> {
                    new PointLight {
                        // The same layout shifted 130 units along x, the same offset that
                        // separates the two cameras, lights player two's half.
                        Color = Color.Beige,
                        Position= new Vector3(150,20,-60),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight {
                        Color = Color.Beige,
                        Position= new Vector3(210,20,-20),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight {
                        Color = Color.Beige,
                        Position= new Vector3(210,20,-60),
                        Intensity =1,
                        Radius = 50
                    },
                    new PointLight{
                        Color = Color.Beige,
                        Position= new Vector3(150,20,-20),
                        Intensity =1,
                        Radius = 50
                    }
                }
            };
            #endregion

            // Must run before any Settings.Get below: gravity, round time, round limit, gamma and
            // controller type all come from it.
            Settings.Load();

            #region Models
            //TILES
            TriggerModel = Content.Load<Model>("models/tile_trigger");
            // Each tile kind comes in two models; the trash floors below use floorModel on player
            // one's side and floorModel2 on player two's.
            Model floorModel = Content.Load<Model>("models/tile_floor");
            Model floorModel2 = Content.Load<Model>("models/tile_floor2");
            Model wallModel = Content.Load<Model>("models/tile_wall");
            Model wallModel2 = Content.Load<Model>("models/tile_wall2");
            Model tableModel = Content.Load<Model>("models/tile_table");
            Model tableModel2 = Content.Load<Model>("models/tile_table2");

            // The map is built from the "maps/map1" content asset together with both variants of
            // each tile model.
            Map = new GameMap(this, Content.Load<MapData>("maps/map1"), floorModel, floorModel2, wallModel, wallModel2, tableModel, tableModel2);
            // Player one starts at x 80 and player two at x 150. Both are scaled to 0.75 and given
            // a yaw of pi, a half turn.
            Players = new List<Player> {
                new Player(this,new Transform(new Vector3(16*5,0,0))
                { ScaleX = 0.75f, ScaleY  = 0.75f, ScaleZ = 0.75f, Rotation = Quaternion.CreateFromYawPitchRoll((float)Math.PI, 0, 0)},
                Content.Load<Model>("models/players/Dres"),
                PlayerIndex.One, TriggerModel),

                new Player(this, new Transform(new Vector3(150,0,0))
                { ScaleX = 0.75f, ScaleY = 0.75f, ScaleZ = 0.75f, Rotation = Quaternion.CreateFromYawPitchRoll((float)Math.PI, 0, 0) },
                Content.Load<Model>("models/players/Komuch"),PlayerIndex.Two, TriggerModel)
            };
            #endregion
            #region Physics
            // Gravity is taken from the Physics category of the settings.
            Physics.Gravity = Settings.Get<float>(SettingsCategory.Physics, "Gravity");
            #endregion
            #region GameLogic
            // Round time and round limit are read from the Game category of the settings.
            GameLogic = new Logic(Settings.Get<float>(SettingsCategory.Game, "RoundTime"), Settings.Get<int>(SettingsCategory.Game, "RoundLimit"), this);
            GameLogic.TrapsAreActiveImmediatly = Settings.Get<bool>(SettingsCategory.Game, "TrapsWorkingAfterPlacingInstatly");


            // Overrides the 2.2 default; changes made later with F11 and F12 only change the
            // field.
            gamma = Settings.Get<float>(SettingsCategory.Core, "Gamma");

            // Camera i follows player i, so list order decides which half of the screen shows
            // which player.
            for (int i = 0; i < Players.Count; i++) {
                Cameras[i].TargetEntity = Players[i];
            }
            // Assumes exactly two players, in the order created above.
            GameLogic.StateGame.AssignPlayers(Players[0], Players[1]);

            #endregion


            // "ControllerTyp" is the stored key as written; it must match the settings entry
            // exactly.
            Controller.ControllerType = Settings.Get<ControllerType>(SettingsCategory.Game, "ControllerTyp"); 
            // Needs the controller type set on the line above; this also creates the UiManager
            // that Update and Draw use.
            InitializeImages(Controller.ControllerType);

            // Created after the UI; UnloadContent saves it.
            Input = new Input();

            #region Food and Trash
            Model trashModel = Content.Load<Model>("models/Paper Bag");
            // Row -1 lies outside the loaded map data, so AddTile creates the tile before a floor
            // and the trash bin are placed on it.
            Point pos = new Point(8, -1);
            // Player one's trash tile at column 8 uses floorModel; the one at column 15 uses
            // floorModel2.
            Map.AddTile(pos).AddFloor(new Transform(pos.ToWorld()), floorModel);
            Map.Tiles[pos].SpawnDynamic(new FoodDisposer(trashModel, new Transform(pos.ToWorld()), this));

            pos = new Point(15, -1);
            Map.AddTile(pos).AddFloor(new Transform(pos.ToWorld()), floorModel2);
            Map.Tiles[pos].SpawnDynamic(new FoodDisposer(trashModel, new Transform(pos.ToWorld()), this));
            #endregion

            #region Ovens
            Model ovenModel = Content.Load<Model>("oven");

            pos = new Point(3, 7);
            // Ovens sit at (3, 7) and (20, 7), scaled by 5; SpawnDynamic places each as its tile's
            // dynamic entity.
            Map.Tiles[pos].SpawnDynamic(new Kitchen(this,
                    new Transform(pos.ToWorld())
                    { ScaleX = 5, ScaleY = 5, ScaleZ = 5 },
                    ovenModel, TriggerModel));
            // The bounding box is built after spawning, from the oven now held in Dynamic.
            Map.Tiles[pos].Dynamic.CreateBoundingBox();

            pos = new Point(20, 7);
            Map.Tiles[pos].SpawnDynamic(new Kitchen(this,
                new Transform(pos.ToWorld())
                { ScaleX = 5, ScaleY = 5, ScaleZ = 5 },
                ovenModel, TriggerModel));
            Map.Tiles[pos].Dynamic.CreateBoundingBox();
            #endregion
            #region Mirror
            #region Model and ReflectShader
            // The content manager caches loaded models, so swapping the effect below changes every
            // user of "models/tile_mirror".
            Model mirrorModel = Content.Load<Model>("models/tile_mirror");
            // Every mesh part is switched to the reflect shader, which CubeMapSetUp later feeds an
            // environment map.
            foreach (ModelMesh mesh in mirrorModel.Meshes) {
                foreach (ModelMeshPart meshPart in mesh.MeshParts) {
                    meshPart.Effect = Effects.Mirror;
                }
            }
            #endregion
            pos = new Point(1, 7);
            // The mirror is rotated 3/2 pi in yaw. Its name "Mirror" keeps it out of the cube-map
            // capture, and its tiles (1, 7) and (22, 7) must match the capture points in
            // DrawCubeMaps.
            Map.Tiles[pos].AddStatic(new Transform(pos.ToWorld()) { Rotation = Quaternion.CreateFromYawPitchRoll((float)Math.PI * 3.0f / 2.0f, 0, 0) }, mirrorModel, "Mirror");

            pos = new Point(22, 7);
            Map.Tiles[pos].AddStatic(new Transform(pos.ToWorld()) { Rotation = Quaternion.CreateFromYawPitchRoll((float)Math.PI * 3.0f / 2.0f, 0, 0) }, mirrorModel, "Mirror");
            #endregion

            #region BonusSpawn
            Model starModel = Content.Load<Model>("star");
            // One spawner per player, both using the star model and the same extra arguments.
            FirstPlayerBonusSpawner = new BonusSpawner(this, starModel, PlayerIndex.One, 1, null, null, -1);
            SecondPlayerBonusSpawner = new BonusSpawner(this, starModel, PlayerIndex.Two, 1, null, null, -1);
            #endregion
        }
        #endregion

        protected override void UnloadContent()
        {
            // Writes the settings and the input state back so they persist to the next session.
            Settings.Save();
            Input.Save();
        }
        #region Update & Draw
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // F1 and F2 force exposure to an extreme; during play Draw then eases it back at 5%
            // per frame from the metered brightness.
            if (Keyboard.GetState().IsKeyDown(Keys.F1)) {
                exposure = 0.0001f;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F2)) {
                exposure = 100f;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F11)) {
                // While held, F11 or F12 changes gamma by 0.01 every frame.
                gamma -= 0.01f;
            }
            if(Keyboard.GetState().IsKeyDown(Keys.F12)) {
                gamma += 0.01f;
            }

            // Keeps gamma within 0.01 to 30, so the value sent to the HDR shader stays positive.
            if (gamma < 0.01f) {
                gamma = 0.01f;
            } else if(gamma > 30f) {
                gamma = 30f;
            }

            // The query is lazy: its filter runs while the loop walks the tiles, so each dynamic
            // entity is seen once per frame.
            var dynamicEnts = from x in Map.Tiles.Values where x.Dynamic != null select x;
            foreach (var tile in dynamicEnts) {
                tile.Dynamic.Update(gameTime);
                // The tile drops a destroyed dynamic entity straight after its update, in the same
                // frame.
                if (tile.Dynamic.IsDestroyed)
                    tile.DestroyDynamic();
            }


            FirstPlayerBonusSpawner.Update(gameTime);
            SecondPlayerBonusSpawner.Update(gameTime);
            
            foreach(var mg in Minigames) {
                mg.Update(gameTime);
            }
            // Finished minigames are removed only after the loop, because a list cannot be changed
            // while foreach is walking it.
            Minigames.RemoveAll(mg => mg.State == MGState.Ended);

            foreach(var b in Behaviours) {
                b.Update(gameTime);
            }
            // Behaviours are pruned after the loop for the same reason as minigames.
            Behaviours.RemoveAll(b => b.IsDestroyed == true);

            for (int i = 0; i < Players.Count; i++)
                Players[i].Update(gameTime);

            // Input is refreshed after the players have updated and before the per-player
            // interfaces read it.
            Input.Update();

            for (int i = 0; i < Players.Count; i++)
                UiManager.PlayerInterfaces[i].Update();

            // Cameras update after the players they target have moved this frame.
            for (int i = 0; i < Cameras.Count; i++)
                Cameras[i].Update(gameTime);

            SoundCooldown.Update(gameTime, false);

            // Game logic runs last, once every entity has been updated for this frame.
            GameLogic.Update(gameTime);
            base.Update(gameTime);
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // Clears the back buffer so menu states, which skip the 3D pass, start from black.
            GraphicsDevice.Clear(Color.Black);

            // The viewport is saved here because the scene pass switches it to each camera's half;
            // it is restored before the state UI is drawn.
            var tmpViewPort = graphics.GraphicsDevice.Viewport;

            // The flag is set before the bake runs, so DrawCubeMaps is called only once.
            if(!hadDrawnCubeMaps) {
                hadDrawnCubeMaps = true;
                DrawCubeMaps();
            }

            // In the menu no 3D scene is rendered at all; only the UI switch below draws.
            if(GameLogic.State != GameState.Menu) {
                // Meters the image tone-mapped in the previous frame, so exposure always trails
                // the picture by one frame.
                if(!firstFrame)
                    exposure = FindAverage(toneMappedRenderTarget);
                else {
                    
                    // toneMappedRenderTarget has not been drawn yet on the first frame, so
                    // exposure keeps its current value.
                    firstFrame = false;
                }
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);
                GraphicsDevice.Clear(Color.Black);
                // Alpha blending is on for the entity pass and is reset to Opaque before the HDR
                // resolve.
                GraphicsDevice.BlendState = BlendState.AlphaBlend;


                var ents1 = new List<Entity>();
                foreach (Tile t in Map.Tiles1) {
                    if (t.Floor != null) ents1.Add(t.Floor);
                    if (t.Static != null) ents1.Add(t.Static);
                    if (t.Wall != null) ents1.Add(t.Wall);
                    if (t.Corner != null) ents1.Add(t.Corner);
                    // Player one's half adds a dynamic entity only when it is visible; player
                    // two's half is filtered for visibility after gathering.
                    if (t.Dynamic != null && t.Dynamic.IsVisible == true) ents1.Add(t.Dynamic);
                }
                var ents2 = new List<Entity>();
                foreach (Tile t in Map.Tiles2) {
                    if (t.Floor != null) ents2.Add(t.Floor);
                    if (t.Static != null) ents2.Add(t.Static);
                    if (t.Wall != null) ents2.Add(t.Wall);
                    if (t.Corner != null) ents2.Add(t.Corner);
                    if (t.Dynamic != null) ents2.Add(t.Dynamic);
                }
                // Sorting on the bool Selected puts false before true, so on player two's half
                // selected entities are drawn last.
                ents2 = ents2.Where(x => x.IsVisible==true).OrderBy(o => o.Selected).ToList();

                // By day each camera shows its own player's half with the skybox, and entities get
                // their own PlayerIndex.
                if (GameLogic.State == GameState.PlayingDay) {
                    graphics.GraphicsDevice.Viewport = Cameras[0].Viewport;
                    DrawSkybox(Cameras[0]);
                    foreach (Entity ent in ents1) {
                        if (Cameras[0].InView(ent))
                            ent.DrawModel(Cameras[0], PlayerIndex.One);
                    }
                    Players[0].DrawModel(Cameras[0], PlayerIndex.One);

                    graphics.GraphicsDevice.Viewport = Cameras[1].Viewport;
                    DrawSkybox(Cameras[1]);
                    foreach (Entity ent in ents2) {
                        if (Cameras[1].InView(ent))
                            ent.DrawModel(Cameras[1],PlayerIndex.Two);
                    }
                    Players[1].DrawModel(Cameras[1], PlayerIndex.Two);
                }
                else if(GameLogic.State == GameState.PlayingNight) {
                    // By night the halves are swapped: camera 0 shows player two's kitchen, drawn
                    // with PlayerIndex.Two, and player one is drawn inside it. No skybox is drawn
                    // at night.
                    graphics.GraphicsDevice.Viewport = Cameras[0].Viewport;
                    foreach (Entity ent in ents2) {
                        if (Cameras[0].InView(ent))
                            ent.DrawModel(Cameras[0], PlayerIndex.Two);
                    }
                    Players[0].DrawModel(Cameras[0], PlayerIndex.Two);

                    graphics.GraphicsDevice.Viewport = Cameras[1].Viewport;
                    foreach (Entity ent in ents1) {
                        if (Cameras[1].InView(ent))
                            ent.DrawModel(Cameras[1], PlayerIndex.One);
                    }
                    Players[1].DrawModel(Cameras[1], PlayerIndex.One);
                }


                // The resolve pass is drawn opaque so the HDR quad replaces the target's contents
                // rather than blending with them.
                GraphicsDevice.BlendState = BlendState.Opaque;
                DrawHDR();
                // The outline pass both composites the scene and adds the glow, so when nothing is
                // selected the tone-mapped image is simply copied to the back buffer instead.
                if ((Players[0].SelectedTile != null || Players[1].SelectedTile != null)
                    && (GameLogic.State == GameState.PlayingDay || GameLogic.State == GameState.PlayingNight)) {
                        DrawOutline();
                }else {
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp,
                    DepthStencilState.None, null);
                    spriteBatch.Draw(toneMappedRenderTarget, graphics.GraphicsDevice.PresentationParameters.Bounds, Color.White);                    
                    spriteBatch.End();
                }
                // Drawn after the scene so in-game UI sits on top of the composited image.
                UiManager.DrawGame(gameTime);

            }
            // Restores the full viewport saved at the start so the state UI covers the whole
            // screen.
            graphics.GraphicsDevice.Viewport = tmpViewPort;
            // States not listed draw no UI here.
            switch (GameLogic.State) {
                case GameState.Menu:
                    UiManager.DrawMenu();
                    break;
                case GameState.IntroScreen:
                    UiManager.DrawInputIntro();
                    break;
                case GameState.PreGameScreen:
                    UiManager.DrawPreGameScreen();
                    break;
                case GameState.Paused:
                    UiManager.DrawPaused();
                    break;
                case GameState.PlayingDay:
                case GameState.PlayingNight:
                    UiManager.DrawSprites();
                    break;
                case GameState.RoundSummary:
                    UiManager.DrawRoundSummary();
                    break;
                case GameState.GameOver:
                    UiManager.DrawGameScore();
                    break;
                default:
                    break;
            }
            // SpriteBatch changes the blend, depth and sampler states, so they are reset for the
            // next frame's 3D pass.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            base.Draw(gameTime);
        }


        #region CubeMaps Draw
        /// <summary>
        /// Renders the six faces of one cube map from a single point, reusing one projection for
        /// all faces.
        /// </summary>
        private void DrawCubeMap(Vector3 position, Matrix proj, RenderTargetCube tex, List<Entity> ents, PlayerIndex index) {
            Matrix view = Matrix.Identity;
            // The face index is cast to CubeMapFace; each face looks along its own axis with an up
            // vector that keeps the face images oriented as the cube map expects.
            for(int i = 0;i<6;i++) {
                CubeMapFace face = (CubeMapFace)i;
                switch (face) {
                    case CubeMapFace.NegativeX:
                        view = Matrix.CreateLookAt(position, position + Vector3.Left, Vector3.Up);
                        break;
                    case CubeMapFace.NegativeY:
                        view = Matrix.CreateLookAt(position, position + Vector3.Down, Vector3.Forward);
                        break;
                    case CubeMapFace.NegativeZ:
                        view = Matrix.CreateLookAt(position, position + Vector3.Forward, Vector3.Up);
                        break;
                    case CubeMapFace.PositiveX:
                        view = Matrix.CreateLookAt(position, position + Vector3.Right, Vector3.Up);
                        break;
                    case CubeMapFace.PositiveY:
                        view = Matrix.CreateLookAt(position, position + Vector3.Up, Vector3.Backward);
                        break;
                    case CubeMapFace.PositiveZ:
                        view = Matrix.CreateLookAt(position, position + Vector3.Backward, Vector3.Up);
                        break;                    
                    default:
                        break;
                }
                // Each face is bound as its own render target, which also sets the viewport to the
                // whole 1024-pixel face.
                graphics.GraphicsDevice.SetRenderTarget(tex, face);
                // Cleared to white, so any direction not covered by skybox or geometry reflects
                // white.
                graphics.GraphicsDevice.Clear(Color.White);
                // The skybox goes first with depth off, so the geometry drawn after it always
                // covers it.
                DrawSkybox(view, proj);
                foreach (Entity e in ents) {
                    // Entities outside this face's frustum are skipped.
                    if (Camera.InView(view, proj, e))
                        e.DrawModel(view, proj, position,index);
                }               

            }
            // Rebinds the back buffer so later drawing does not land on the last cube face.
            graphics.GraphicsDevice.SetRenderTarget(null);
        }
        private void DrawCubeMaps() {
            // The capture point is 15 units above the mirror tile and 4.5 units along
            // Vector3.Forward, which is -z.
            var position = new Point(1, 7).ToWorld() + Vector3.Up*15f + Vector3.Forward*4.5f;
            // A 90-degree field of view with aspect 1 makes each render cover exactly one cube
            // face.
            Matrix projMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 0.1f, 10000);
            

            var ents = new List<Entity>();
            foreach (Tile t in Map.Tiles1) {
                if (t.Floor != null) ents.Add(t.Floor);
                // Only floors, statics, walls and corners are captured. Mirrors, dynamic entities
                // and players are left out, so reflections show the static kitchen as it was at
                // the first Draw.
                if (t.Static != null && t.Static.Name != "Mirror") ents.Add(t.Static);
                if (t.Wall != null) ents.Add(t.Wall);
                if (t.Corner != null) ents.Add(t.Corner);
            }
            // Lights are switched before each capture so the day and night maps are lit
            // differently.
            Lights.Day();
            DrawCubeMap(position, projMatrix, leftDayCubeMap, ents, PlayerIndex.One);
            Lights.Night();
            DrawCubeMap(position, projMatrix, leftNightCubeMap, ents, PlayerIndex.One);
            var ents1 = new List<Entity>();
            foreach (Tile t in Map.Tiles2) {
                if (t.Floor != null) ents1.Add(t.Floor);
                if (t.Static != null && t.Static.Name != "Mirror") ents1.Add(t.Static);
                if (t.Wall != null) ents1.Add(t.Wall);
                if (t.Corner != null) ents1.Add(t.Corner);
            }
            position = new Point(22, 7).ToWorld() + Vector3.Up * 15f + Vector3.Forward * 4.5f;
            Lights.Day();
            DrawCubeMap(position, projMatrix, rightDayCubeMap, ents1, PlayerIndex.Two);
            Lights.Night();
            DrawCubeMap(position, projMatrix, rightNightCubeMap, ents1, PlayerIndex.Two);
            // Leaves day lighting active after the bake.
            Lights.Day();
        }
        #endregion
        
        /// <summary>
        /// Depth testing is off so the skybox never hides scene geometry. Clockwise culling draws
        /// the inward faces of the cube the camera sits inside. Both states are restored
        /// afterwards.
        /// </summary>
        private void DrawSkybox(Matrix viewMatrix, Matrix projMatrix) {
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            graphics.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            Skybox.Draw(viewMatrix, projMatrix);

            // Counter-clockwise culling and the default depth state are the device defaults the
            // entity passes expect.
            graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }   

        #region HDR
        /// <summary>
        /// Reads the average scene color from the smallest mip level, turns it into a luminance
        /// and eases the current exposure towards the value that matches it.
        /// </summary>
        private float FindAverage(RenderTarget2D toneMappedRenderTarget) {
            // Reads one half-float texel from the last mip level, the most reduced copy of the
            // whole tone-mapped image.
            HalfVector4[] colors1D = new HalfVector4[1];
            toneMappedRenderTarget.GetData(toneMappedRenderTarget.LevelCount - 1, null, colors1D, 0, 1);

            Vector4 color4 = colors1D[0].ToVector4();
            // Rec. 709 luminance weights applied to the averaged red, green and blue.
            float averageLuminance = 0.2126f * color4.X + 0.7152f * color4.Y + 0.0722f * color4.Z;
            // Clamping keeps the exposure target between 0.5 / 0.7 ≈ 0.71 and 0.5 / 0.3 ≈ 1.67,
            // whatever the scene brightness.
            averageLuminance = MathHelper.Clamp(averageLuminance, 0.3f, 0.7f);
            // Moves 5% of the way towards the target each call. For example, exposure 1 and
            // luminance 0.25 clamp to 0.3, giving a target of 1.667 and a new exposure of 1 + 0.05
            // × 0.667 ≈ 1.033.
            return MathHelper.Lerp(exposure, 0.5f / averageLuminance, 0.05f);
        }
        private void DrawHDR() {

            // select the texture our rendering to allow us to use it for screen post procesing
            graphics.GraphicsDevice.SetRenderTarget(toneMappedRenderTarget);

            // set the shader parameters
            Effects.HDR.Parameters["Scene"].SetValue(sceneRenderTarget);
            // Gamma and exposure are set every frame, so runtime changes to either take effect on
            // the next resolve.
            Effects.HDR.Parameters["gamma"].SetValue(gamma);
            Effects.HDR.Parameters["exposure"].SetValue(exposure);
            

            // The pass is applied after all parameters are set, so the quad is drawn with this
            // frame's values.
            Effects.HDR.CurrentTechnique.Passes[0].Apply();

            // The quad writes the tone-mapped scene to every pixel of toneMappedRenderTarget.
            FullScreenQuad.Render(graphics.GraphicsDevice);
            // Rebinds the back buffer for the outline or copy step that follows.
            graphics.GraphicsDevice.SetRenderTarget(null);
        }
        #endregion
        /// <summary>
        /// Lets a gameplay camera reuse the matrix-based skybox drawing shared with the cube-map
        /// bake.
        /// </summary>
        private void DrawSkybox(Core.Camera cam) {
            DrawSkybox(cam.View, cam.Projection);
        }

        #region DrawOutline
        /// <summary>
        /// Builds a mask of the selected entities, processes it at half size, then composites
        /// scene, mask and processed mask onto the back buffer.
        /// </summary>
        private void DrawOutline() {
            graphics.GraphicsDevice.SetRenderTarget(selectionRenderTarget);
            // Depth is disabled so every selected object reaches the mask even if something would
            // cover it; the mask target has no depth buffer anyway.
            graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = false };
            graphics.GraphicsDevice.Clear(Color.Black);

            for (int i = 0; i < Players.Count; i++) {
                // A player with a selected tile but no selected entity adds nothing to the mask.
                if (Players[i].SelectedTile != null && Players[i].SelectedTile.SelectedEntity != null) {
                    // Restricts drawing to that player's half, so each outline lands under the
                    // right camera.
                    graphics.GraphicsDevice.Viewport = new Viewport(Cameras[i].Viewport.Bounds);
                    Players[i].SelectedTile.SelectedEntity.DrawSelected(Cameras[i]);
                    Players[i].DrawSelected(Cameras[i]);
                }
            }

            // Binding this target resets the viewport to its full half-size area, replacing the
            // per-camera viewport left by the loop.
            graphics.GraphicsDevice.SetRenderTarget(selectionRenderTarget2);

            // Technique 1 is used. Its first pass reads the mask and writes the half-size
            // intermediate, and its second pass does the final composite.
            Effects.OutlineEffect.CurrentTechnique = Effects.OutlineEffect.Techniques[1];
            Effects.OutlineEffect.FillTexture = selectionRenderTarget;
            Effects.OutlineEffect.CurrentTechnique.Passes[0].Apply();
            FullScreenQuad.Render(graphics.GraphicsDevice);

            // The composite goes to the back buffer at full size.
            graphics.GraphicsDevice.SetRenderTarget(null);

            // The final pass needs the raw mask, the tone-mapped scene and the half-size result
            // together.
            Effects.OutlineEffect.FillTexture = selectionRenderTarget;
            Effects.OutlineEffect.SceneTexture = toneMappedRenderTarget;
            Effects.OutlineEffect.GrabTexture = selectionRenderTarget2;
            Effects.OutlineEffect.CurrentTechnique.Passes[1].Apply();

            FullScreenQuad.Render(graphics.GraphicsDevice);
            // Turns depth testing back on for the UI and state resets that follow.
            graphics.GraphicsDevice.DepthStencilState = new DepthStencilState { DepthBufferEnable = true };
        }
        #endregion
           
        #endregion
        #region Light Switch
        /// <summary>
        /// Switches the shared lights to day mode for all later draws.
        /// </summary>
        internal void Day() {
            Lights.Day();
        }

        /// <summary>
        /// Switches the shared lights to night mode.
        /// </summary>
        internal void Night() {
            Lights.Night();
        }
        #endregion

        #region SetUp Cube Map
        /// <summary>
        /// Binds the reflection map for player p's half to the effect's "EnvironmentMap" parameter.
        /// Every state other than PlayingDay gets the night map, and player indices other than One
        /// and Two leave the parameter unchanged.
        /// </summary>
        public void CubeMapSetUp(Effect e, PlayerIndex p) {
            switch (p) {
                case PlayerIndex.One:
                    // Player one's half uses the left maps, baked at the mirror on tile (1, 7).
                    if (GameLogic.State == GameState.PlayingDay)
                        e.Parameters["EnvironmentMap"].SetValue(leftDayCubeMap);
                    else
                        e.Parameters["EnvironmentMap"].SetValue(leftNightCubeMap);
                    break;
                case PlayerIndex.Two:
                    // Player two's half uses the right maps, baked at the mirror on tile (22, 7).
                    if (GameLogic.State == GameState.PlayingDay)
                        e.Parameters["EnvironmentMap"].SetValue(rightDayCubeMap);
                    else
                        e.Parameters["EnvironmentMap"].SetValue(rightNightCubeMap);
                    break;
            }
        }
        #endregion
    }
}
