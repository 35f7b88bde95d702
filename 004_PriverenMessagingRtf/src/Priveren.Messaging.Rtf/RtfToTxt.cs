/*
 * Converts an RTF string to plain text in three stages: parse it into a group tree, let the
 * interpreter walk that tree with the text converter as its listener, then return the text the
 * converter collected.
 */
using Itenso.Rtf;
using Itenso.Rtf.Converter.Text;
using Itenso.Rtf.Interpreter;
using Itenso.Rtf.Parser;
using Itenso.Rtf.Support;
using System;

namespace Priveren.Messaging.Rtf
{
    public static class RtfToTxt
    {
        public static string Convert(string RTF)
        {
            //- SETUP PARSER
            var imageAdapter = new Itenso.Rtf.Converter.Image.RtfVisualImageAdapter("{0}{1}", System.Drawing.Imaging.ImageFormat.Jpeg);

            var structureBuilder = new RtfParserListenerStructureBuilder();
            // With IgnoreContentAfterRootGroup set, anything after the closing brace of the first
            // top-level group is not parsed.
            var parser = new RtfParser(structureBuilder)
            {
                IgnoreContentAfterRootGroup = true
            };

            //- PARSE
            parser.Parse(new RtfSource(RTF));

            //- GET STRUCTURE FOR TEXT CONVERTER
            var rootGroup = structureBuilder.StructureRoot;

            //- TEXT CONVERTER SETUP
            var connvertSettings = new RtfTextConvertSettings();
            // List bullets come out as a hyphen in the plain text.
            connvertSettings.BulletText = "-";

            var textConverter = new RtfTextConverter(connvertSettings);

            //- SETUP INTERPRETER
            var interpreterSettings = new RtfInterpreterSettings();
            interpreterSettings.IgnoreDuplicatedFonts = true;
            interpreterSettings.IgnoreUnknownFonts = true;

            // The converter builds PlainText as the interpreter feeds it content, so the text can
            // only be read after this call.
            RtfInterpreterTool.Interpret(rootGroup, interpreterSettings, textConverter);

            //- GET RESULTANT TEXT
            return textConverter.PlainText;
        }
    }
}
