/*
 * One LastMinuteGame for all game tests, created and driven on a thread of its own: the GL
 * context belongs to the thread that made it. Run queues a call on that thread and waits for it.
 * Config.ini and Input.ini go to a fresh temporary config folder. Keys are held by adding them to
 * the list that MonoGame's Keyboard.GetState reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LastMinuteGame.Tests
{
    public class TestGame : LastMinuteGame
    {
        public static GameTime Elapsed(double seconds) => new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));

        public void DrawFrame() => Draw(Elapsed(1 / 60.0));

        public void Step(double seconds = 1 / 60.0) => Update(Elapsed(seconds));

        public static List<Keys> HeldKeys => (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Holds the keys for one Update of the given length, then releases them for another.</summary>
        public void Tap(double seconds, params Keys[] keys)
        {
            Hold(seconds, 1, keys);
            Step(seconds);
        }

        public void Hold(double seconds, int frames, params Keys[] keys)
        {
            HeldKeys.AddRange(keys);
            for (int i = 0; i < frames; i++)
                Step(seconds);
            HeldKeys.Clear();
        }
    }

    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();

        public TestGame Game { get; private set; }

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "lmg-config-" + Guid.NewGuid().ToString("N")));
            new Thread(() => { foreach (var call in calls.GetConsumingEnumerable()) call(); }) { IsBackground = true }.Start();
            Run(() => { Game = new TestGame(); Game.RunOneFrame(); });
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                calls.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            calls.CompleteAdding();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
