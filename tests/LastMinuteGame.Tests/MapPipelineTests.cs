/*
 * The map job: a .map text built by MapPipeline's own importer, processor and writer, then read
 * back at run time through its content reader.
 */
using System;
using System.IO;
using MapPipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using MonoGame.Framework.Content.Pipeline.Builder;
using Xunit;

namespace LastMinuteGame.Tests
{
    public class MapPipelineTests
    {
        /// <summary>
        /// Writes the map text to a fresh temp folder, builds it to level.xnb with the MapPipeline
        /// assembly loaded, then reads it back through a ContentManager, so each test runs the
        /// whole build-and-load path.
        /// </summary>
        static MapData BuildAndLoad(string text)
        {
            // A new GUID folder per call keeps each build's output and intermediate files apart
            // from other tests.
            var dir = Path.Combine(Path.GetTempPath(), "mapjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "level.map"), text);
            var manager = new PipelineManager(dir, Path.Combine(dir, "bin"), Path.Combine(dir, "obj")) {
                Platform = TargetPlatform.DesktopGL, Profile = Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef
            };
            // Lets the pipeline find the importer, processor and writer for .map files.
            manager.AddAssembly(typeof(MapProcessor).Assembly.Location);
            manager.BuildContent(Path.Combine(dir, "level.map"), Path.Combine(dir, "bin", "level.xnb"));
            // The content root is bin, so the asset name "level" resolves to the level.xnb built
            // above.
            var content = new ContentManager(new GameServiceContainer(), Path.Combine(dir, "bin"));
            return content.Load<MapData>("level");
        }

        [Fact]
        public void MapTextIsBuiltAndReadBack()
        {
            var map = BuildAndLoad("W10\nH8\n\nT2,3\nT5,1\n");
            Assert.Equal(10, map.Width);
            Assert.Equal(8, map.Height);
            // Table entries come back as (x, y) tuples in file order.
            Assert.Equal(new[] { Tuple.Create(2, 3), Tuple.Create(5, 1) }, map.Tables);
        }

        [Fact]
        public void TableLineWithoutCommaFailsTheBuild()
        {
            // "T23" has no comma, so the failure comes out of BuildContent wrapped in a
            // PipelineException.
            var e = Assert.Throws<PipelineException>(() => BuildAndLoad("W10\nH8\nT23\n"));
            Assert.IsType<IndexOutOfRangeException>(e.InnerException);
        }
    }
}
