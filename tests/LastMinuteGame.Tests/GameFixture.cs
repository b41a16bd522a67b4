/*
 * One LastMinuteGame for all game tests, created and driven on a thread of its own: the GL
 * context belongs to the thread that made it. Run queues a call on that thread and waits for it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace LastMinuteGame.Tests
{
    public class TestGame : LastMinuteGame
    {
        public void DrawFrame() => Draw(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
    }

    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();

        public TestGame Game { get; private set; }

        public GameFixture()
        {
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
