/*
 * Turns the imported lines into a MapData, where each line's first character selects width, height
 * or a table position.
 */
namespace MapPipeline
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Content.Pipeline;

    [ContentProcessor(DisplayName = "MAP file Processor")]
    public class MapProcessor : ContentProcessor<string[], MapData>
    {
        public override MapData Process(string[] input, ContentProcessorContext context)
        {
            try
            {
                context.Logger.LogMessage("Processing MapData");
                var mapData = new MapData();
                var tables = new List<Tuple<int, int>>();

                foreach (var line in input)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // Lines starting with any other character are ignored, and a repeated W or H
                    // overwrites the earlier value.
                    switch (line[0])
                    {
                        case 'H':
                            mapData.Height = int.Parse(line.Substring(1));
                            break;
                        // A line such as T3,5 adds (3, 5), while a missing comma or a non-number
                        // throws.
                        case 'T':
                            var parts = line.Substring(1).Split(',');
                            tables.Add(new Tuple<int, int>(int.Parse(parts[0]), int.Parse(parts[1])));
                            break;
                        case 'W':
                            mapData.Width = int.Parse(line.Substring(1));
                            break;
                    }
                }

                // With no T lines, Tables is an empty array, and a missing W or H leaves 0.
                mapData.Tables = tables.ToArray();
                return mapData;
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the build still fails.
                context.Logger.LogMessage("Error {0}", e);
                throw;
            }
        }
    }
}
