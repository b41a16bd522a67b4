/*
 * Reads each .map file as raw text lines and hands them, unparsed, to MapProcessor, its default
 * processor.
 */
namespace MapPipeline
{
    using System.IO;
    using Microsoft.Xna.Framework.Content.Pipeline;

    [ContentImporter(".map", DisplayName = "Milky Thieves Map (text) Importer", DefaultProcessor = "MapProcessor")]
    internal class MapImporter : ContentImporter<string[]>
    {
        public override string[] Import(string filename, ContentImporterContext context)
        {
            context.Logger.LogMessage("Importing MAP file: {0}", filename);
            // Blank lines are kept here; the processor skips them.
            return File.ReadAllLines(filename);
        }
    }
}
