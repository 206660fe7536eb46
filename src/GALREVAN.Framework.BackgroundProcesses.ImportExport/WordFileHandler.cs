/*
 * Same life cycle as the Excel handler, for a docx. It opens the file for read and write, lets the
 * caller set the default font and run a mail merge on GetDocument, then saves the document to a
 * rewound MemoryStream. Dispose releases the file.
 */
using Syncfusion.DocIO.DLS;
using System;
using System.IO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>Opens a Word file for a mail merge and saves it to memory.</summary>
    public class WordFileHandler : IDisposable
    {
        private const string DefaultFontName = "Times New Roman";
        private readonly FileStream _stream;
        private readonly WordDocument _document;

        public WordFileHandler(string path, FileMode mode)
        {
            _stream = new FileStream(path, mode, FileAccess.ReadWrite);
            _document = new WordDocument(_stream);
        }

        public void DefaultConfigureWord() => _document.DefaultFontName = DefaultFontName;

        /// <summary>
        /// Returns the live document, not a copy: edits made through it, such as MailMerge.Execute,
        /// show up in the next SaveMemoryStream.
        /// </summary>
        public WordDocument GetDocument() => _document;

        public MemoryStream SaveMemoryStream()
        {
            var memoryStream = new MemoryStream();
            _document.Save(memoryStream);
            // Rewound so that the response body starts at the first byte.
            memoryStream.Position = 0;
            return memoryStream;
        }

        public void Dispose()
        {
            // The document goes first, then the stream it was read from.
            _document.Dispose();
            _stream.Dispose();
        }
    }
}
