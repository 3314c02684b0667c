using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Camera;
using SwarmData.Collision;
using SwarmData.Render;
using SwarmData.Screen;

namespace SwarmData
{
    /// <summary>
    /// The game the engine runs. It owns the game-wide services as static members (content,
    /// screens, input, sound, fonts, text, rendering, collision) and runs each frame:
    /// Update: input, screens, the 3D scene, sound, components.
    /// Draw: clear, the 3D scene through the current camera, the 2D layers, the screens, the texts,
    /// components.
    /// </summary>
    public class FrameworkCore : Game
    {
        private static FrameworkCore game;
        private static ContentManager contentManager;
        private static GameScreenManager screenManager;
        private static InputComponentManager inputManager;
        private static SoundManager soundManager;
        private static FontManager fontManager;
        private static TextManager textManager;
        private static RenderContext renderContext;
        private static CollisionContext collisionContext;
        private static SpriteBatch spriteBatch;
        private static Texture2D blankTexture;
        private static TimeSpan elapsedDeltaTime;
        private static ViewCamera defaultCamera;

        private readonly GraphicsDeviceManager graphics;

        public FrameworkCore()
        {
            game = this;
            graphics = new GraphicsDeviceManager(this);
            contentManager = new CaseInsensitiveContentManager(Services, Path.Combine(AppContext.BaseDirectory, "Content"));
            Content = contentManager;
        }

        public static Game Game
        {
            get { return game; }
        }

        /// <summary>Loads assets from the game's Content folder, whatever the case of their names.</summary>
        public static ContentManager ContentManager
        {
            get { return contentManager; }
        }

        public static GameScreenManager ScreenManager
        {
            get { return screenManager; }
        }

        public static InputComponentManager InputManager
        {
            get { return inputManager; }
        }

        public static SoundManager SoundManager
        {
            get { return soundManager; }
        }

        public static FontManager FontManager
        {
            get { return fontManager; }
        }

        public static TextManager TextManager
        {
            get { return textManager; }
        }

        public static RenderContext RenderContext
        {
            get { return renderContext; }
        }

        public static CollisionContext CollisionContext
        {
            get { return collisionContext; }
        }

        /// <summary>The camera the 3D scene is drawn through: a stage's, else the default one.</summary>
        public static ViewCamera CurrentCamera { get; internal set; }

        /// <summary>The view used while no stage camera is current (menus).</summary>
        internal static ViewCamera DefaultCamera
        {
            get { return defaultCamera; }
        }

        /// <summary>The graphics device's viewport.</summary>
        public static Viewport CurrentViewport
        {
            get { return game.GraphicsDevice.Viewport; }
        }

        /// <summary>The game time of the last update.</summary>
        public static TimeSpan ElapsedDeltaTime
        {
            get { return elapsedDeltaTime; }
        }

        /// <summary>Whether a shadow map is being drawn; the engine draws no shadows, so never.</summary>
        public static bool IsShadowPass
        {
            get { return false; }
        }

        /// <summary>Width of the view (the back buffer) in pixels.</summary>
        public static int ViewWidth
        {
            get { return game.GraphicsDevice.PresentationParameters.BackBufferWidth; }
        }

        /// <summary>Height of the view (the back buffer) in pixels.</summary>
        public static int ViewHeight
        {
            get { return game.GraphicsDevice.PresentationParameters.BackBufferHeight; }
        }

        /// <summary>Root of the 3D scene.</summary>
        public static GameSceneNode Scene3DRoot
        {
            get { return renderContext.Scene3DRoot; }
        }

        /// <summary>The 2D layers (see <see cref="RenderContext.CreateScene2DLayer"/>).</summary>
        public static GameSceneNode[] Scene2DLayers
        {
            get { return renderContext.Scene2DLayers; }
        }

        /// <summary>The 2D layer above all others, for the whole game.</summary>
        public static GameSceneNode Scene2DTopLayer
        {
            get { return renderContext.Scene2DTopLayer; }
        }

        /// <summary>The sprite batch of the 2D layers, screen fades and message boxes.</summary>
        internal static SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>A 1x1 white texture for filled rectangles.</summary>
        internal static Texture2D BlankTexture
        {
            get { return blankTexture; }
        }

        /// <summary>
        /// Asks for the back buffer size of <paramref name="info"/>. The environment variable
        /// SWARM_WINDOW ("WIDTHxHEIGHT", e.g. "1280x720") overrides it, for screens too small for
        /// the requested size.
        /// </summary>
        protected void ChangeGraphics(GraphicsInfo info)
        {
            int width = info.screenWidth;
            int height = info.screenHeight;

            string window = Environment.GetEnvironmentVariable("SWARM_WINDOW");
            if (!string.IsNullOrEmpty(window))
            {
                string[] size = window.Split('x', 'X');
                width = int.Parse(size[0]);
                height = int.Parse(size[1]);
            }

            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
        }

        /// <summary>Creates the game-wide services.</summary>
        protected override void Initialize()
        {
            renderContext = new RenderContext();
            defaultCamera = new ViewCamera(new FollowCamera(), new Rectangle(0, 0, ViewWidth, ViewHeight));
            CurrentCamera = defaultCamera;
            inputManager = new InputComponentManager();
            fontManager = new FontManager();
            textManager = new TextManager();
            collisionContext = new CollisionContext();
            soundManager = new SoundManager();
            screenManager = new GameScreenManager();

            base.Initialize();
        }

        /// <summary>Creates the sprite batch and the blank texture the engine draws 2D with.</summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            blankTexture.Dispose();
            spriteBatch.Dispose();

            base.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            elapsedDeltaTime = gameTime.ElapsedGameTime;

            inputManager.Update(gameTime);
            screenManager.Update(gameTime);
            renderContext.Scene3DRoot.Update(gameTime);
            soundManager.Update();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = GraphicsDevice;
            device.Clear(renderContext.ClearColor);

            RenderTracer tracer = renderContext.renderTracer;
            tracer.Device = device;
            tracer.GameTime = gameTime;

            tracer.View = CurrentCamera.FirstCamera.ViewMatrix;
            tracer.Projection = CurrentCamera.FirstCamera.ProjectionMatrix;

            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearWrap;
            renderContext.Scene3DRoot.Draw(tracer);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            GameSceneNode[] layers = renderContext.Scene2DLayers;
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i].Draw(tracer);
            }
            renderContext.Scene2DTopLayer.Draw(tracer);
            spriteBatch.End();

            screenManager.Draw(gameTime);
            textManager.Draw(spriteBatch);

            base.Draw(gameTime);
        }
    }
}
