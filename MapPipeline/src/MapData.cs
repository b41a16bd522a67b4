/*
 * One map's width, height and table positions as (x, y) pairs.
 */
namespace MapPipeline
{
    using System;

    public class MapData
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public Tuple<int, int>[] Tables { get; set; }
    }
}
