/*
 * Rebuilds a MapData at game runtime from compiled content, reading the same sequence of 32-bit
 * integers that MapContentWriter writes.
 */
namespace MapPipeline
{
    using System;
    using Microsoft.Xna.Framework.Content;

    internal class MapContentReader : ContentTypeReader<MapData>
    {
        protected override MapData Read(ContentReader input, MapData existingInstance)
        {
            var map = new MapData();

            map.Width = input.ReadInt32();
            map.Height = input.ReadInt32();
            // The count prefix sizes the array, and every field must be read in exactly the
            // writer's order or all later values shift.
            var tableLength = input.ReadInt32();
            var tables = new Tuple<int, int>[tableLength];

            for (var idx = 0; idx < tableLength; idx++)
            {
                var x = input.ReadInt32();
                var y = input.ReadInt32();
                tables[idx] = new Tuple<int, int>(x, y);
            }

            map.Tables = tables;

            return map;
        }
    }
}
