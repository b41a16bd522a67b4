/*
 * Serializes a MapData at build time and tells the game to load it as a MapData with
 * MapContentReader.
 */
namespace MapPipeline
{
    using Microsoft.Xna.Framework.Content.Pipeline;
    using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

    [ContentTypeWriter]
    internal class MapContentWriter : ContentTypeWriter<MapData>
    {
        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(MapContentReader).AssemblyQualifiedName;
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return typeof(MapData).AssemblyQualifiedName;
        }

        protected override void Write(ContentWriter output, MapData value)
        {
            // Width comes before Height, which is the order the reader expects.
            output.Write(value.Width);
            output.Write(value.Height);

            // The count precedes the pairs so the reader can size its array, so two tables are
            // written as 2, x1, y1, x2, y2.
            output.Write(value.Tables.Length);
            foreach (var pair in value.Tables)
            {
                output.Write(pair.Item1);
                output.Write(pair.Item2);
            }
        }
    }
}
