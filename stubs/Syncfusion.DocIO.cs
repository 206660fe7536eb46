// Stand-in for Syncfusion DocIO, which no registry here serves: only the members this project
// calls, doing the work through DocumentFormat.OpenXml.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.IO;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        private readonly WordprocessingDocument _document;

        /// <summary>Opens the docx for editing; the stream must be writable.</summary>
        public WordDocument(Stream stream)
        {
            _document = WordprocessingDocument.Open(stream, true);
            MailMerge = new MailMerge(_document.MainDocumentPart.Document);
        }

        public MailMerge MailMerge { get; }

        public string DefaultFontName
        {
            set
            {
                var stylesPart = _document.MainDocumentPart.StyleDefinitionsPart ?? _document.MainDocumentPart.AddNewPart<StyleDefinitionsPart>();
                stylesPart.Styles ??= new Styles();
                var docDefaults = stylesPart.Styles.DocDefaults ??= new DocDefaults();
                var runDefaults = docDefaults.RunPropertiesDefault ??= new RunPropertiesDefault();
                var runProperties = runDefaults.RunPropertiesBaseStyle ??= new RunPropertiesBaseStyle();
                runProperties.RunFonts = new RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value };
            }
        }

        /// <summary>Writes the document as it is now, as docx.</summary>
        public void Save(Stream stream) => _document.Clone(stream).Dispose();

        public void Dispose() => _document.Dispose();
    }

    public class MailMerge
    {
        private readonly Document _document;

        public MailMerge(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Replaces each simple MERGEFIELD whose name is listed by the value at the same position,
        /// keeping the field's run formatting; a null value gives empty text. Other fields stay.
        /// </summary>
        public void Execute(string[] fieldNames, string[] fieldValues)
        {
            foreach (var field in _document.Descendants<SimpleField>().ToList())
            {
                var words = field.Instruction?.Value?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words == null || words.Length < 2 || words[0] != "MERGEFIELD")
                    continue;
                var index = Array.IndexOf(fieldNames, words[1]);
                if (index < 0)
                    continue;
                var run = new Run(new Text(fieldValues[index] ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
                var runProperties = field.Descendants<RunProperties>().FirstOrDefault();
                if (runProperties != null)
                    run.PrependChild(runProperties.CloneNode(true));
                field.InsertBeforeSelf(run);
                field.Remove();
            }
        }
    }
}
