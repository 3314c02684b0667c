using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;

namespace Swarm.Tests
{
    /// <summary>
    /// Runs a SwarmGame on a thread of its own, as Main does, and runs each test step inside one of
    /// its frames. Keys are "pressed" by putting them in the keyboard state MonoGame reports, so the
    /// game reads them through its own input classes.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        private readonly Thread thread;
        private readonly object sync = new object();
        private Func<bool> step;
        private Exception failure;
        private SwarmGame game;

        /// <summary>
        /// Starts a game as a new process would: the game's static state anew, a trial unless
        /// <paramref name="paid"/>, and a storage folder of its own (or <paramref name="storage"/>).
        /// </summary>
        public GameDriver(bool paid = false, string storage = null)
        {
            // Earlier games are finalized first (their windows otherwise break this one's drawing).
            // SwarmGame's static fields go back to their defaults (a ResourcesLoaded left true would
            // let a test start before the loading worker has run) and its static initializer runs
            // again (TypeInitializer.Invoke does not); the particle systems of the last game's
            // graphics device are dropped.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (FieldInfo field in typeof(SwarmGame).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            typeof(GameParticle).GetField("node", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            IntPtr initializer = typeof(SwarmGame).TypeInitializer.MethodHandle.GetFunctionPointer();
            ((System.Action)Activator.CreateInstance(typeof(System.Action), null, initializer))();
            Guide.SimulateTrialMode = !paid;
            StorageFolder = storage ?? Path.Combine(Path.GetTempPath(), "swarm-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SWARM_STORAGE", StorageFolder);
            // A small window keeps level loading short.
            Environment.SetEnvironmentVariable("SWARM_WINDOW", "640x360");

            using (ManualResetEventSlim started = new ManualResetEventSlim())
            {
                thread = new Thread(() =>
                {
                    // MonoGame takes the first thread that used it for the game's thread.
                    typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                        .GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static)
                        .SetValue(null, Environment.CurrentManagedThreadId);
                    game = new SwarmGame();
                    game.Components.Add(new Stepper(game, this));
                    started.Set();
                    game.Run();
                });
                thread.IsBackground = true;
                thread.Start();
                started.Wait();
            }
            Until(() => SwarmGame.ResourcesLoaded, 60);
        }

        /// <summary>The folder that stands for the game's storage device.</summary>
        public string StorageFolder { get; private set; }

        public SwarmGame Game
        {
            get { return game; }
        }

        /// <summary>The screen on top of the screen manager's stack.</summary>
        public GameScreen TopScreen
        {
            get { return Get(TopOfStack); }
        }

        /// <summary>Runs <paramref name="action"/> in the game's next frame.</summary>
        public void Do(System.Action action)
        {
            Until(() => { action(); return true; }, 30);
        }

        public T Get<T>(Func<T> value)
        {
            T result = default(T);
            Do(() => result = value());
            return result;
        }

        public void Frames(int count)
        {
            int left = count;
            Until(() => --left <= 0, 60);
        }

        /// <summary>Checks <paramref name="condition"/> once a frame until it holds; false after the time.</summary>
        public bool Until(Func<bool> condition, double seconds = 20)
        {
            lock (sync)
            {
                failure = null;
                step = condition;
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (step != null && thread.IsAlive && DateTime.UtcNow < end)
                {
                    Monitor.Wait(sync, 100);
                }
                bool done = step == null;
                step = null;
                if (failure != null)
                {
                    throw new InvalidOperationException("A test step failed in the game's frame.", failure);
                }
                return done;
            }
        }

        /// <summary>Waits until a screen of type <typeparamref name="T"/> is on top.</summary>
        public T WaitForScreen<T>(double seconds = 20) where T : GameScreen
        {
            T screen = null;
            Until(() => (screen = TopOfStack() as T) != null && screen.ScreenState == ScreenState.Active, seconds);
            return screen;
        }

        /// <summary>Skips the splash and the story and presses Start on the main menu.</summary>
        public MainMenuScreen ToMainMenu()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(90);
            while (!Get(() => SwarmGame.IsGamepadSelected) && DateTime.UtcNow < end)
            {
                Press(Keys.Enter);
            }
            return WaitMenu();
        }

        /// <summary>Waits for the main menu and for its entries to fade in.</summary>
        public MainMenuScreen WaitMenu()
        {
            MainMenuScreen menu = WaitForScreen<MainMenuScreen>(30);
            Frames(60);
            return menu;
        }

        /// <summary>Holds <paramref name="key"/> down for one frame, then lets it go.</summary>
        public void Press(Keys key)
        {
            Do(() => Keyboard().Add(key));
            Do(() => Keyboard().Remove(key));
        }

        /// <summary>Holds <paramref name="key"/> down for the given frames.</summary>
        public void Hold(Keys key, int frames)
        {
            Do(() => Keyboard().Add(key));
            Frames(frames);
            Do(() => Keyboard().Remove(key));
        }

        public bool IsRunning
        {
            get { return thread.IsAlive; }
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                Do(() => game.Exit());
                thread.Join(TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>The screen on top, read inside a game frame.</summary>
        internal static GameScreen TopOfStack()
        {
            List<GameScreen> screens = Field<List<GameScreen>>(FrameworkCore.ScreenManager, "screens");
            return screens.Count == 0 ? null : screens[screens.Count - 1];
        }

        /// <summary>An instance field of <paramref name="owner"/>, declared by its type or a base type.</summary>
        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>The list of keys down that MonoGame's keyboard state is made from.</summary>
        internal static List<Keys> Keyboard()
        {
            return (List<Keys>)typeof(Microsoft.Xna.Framework.Input.Keyboard)
                .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private void RunStep()
        {
            lock (sync)
            {
                if (step == null)
                {
                    return;
                }
                try
                {
                    if (step())
                    {
                        step = null;
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                    step = null;
                }
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>The component through which the driver's steps run in the game's frames.</summary>
        private sealed class Stepper : GameComponent
        {
            private readonly GameDriver driver;

            public Stepper(Game game, GameDriver driver)
                : base(game)
            {
                this.driver = driver;
            }

            public override void Update(GameTime gameTime)
            {
                driver.RunStep();
            }
        }
    }
}
