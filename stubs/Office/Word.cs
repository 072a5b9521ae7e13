// Stand-in for Microsoft.Office.Interop.Word: Word's application, documents, windows, selection and
// events, with documents as plain text files. OfficeHost shows a window for each document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsAll = -1 }
    public enum WdMergeTarget { wdMergeTargetSelected = 0, wdMergeTargetCurrent = 1, wdMergeTargetNew = 2 }
    public enum WdUseFormattingFrom { wdFormattingFromCurrent = 0, wdFormattingFromSelected = 1 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1 }
    public enum WdSelectionType { wdSelectionIP = 1, wdSelectionNormal = 2 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }

    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public class Application
    {
        private int m_newCount = 0;

        internal Application()
        {
            Documents = new Documents(this);
            Selection = new Selection(this);
            Options = new Options();
            CommandBars = new CommandBars();
            DisplayAlerts = WdAlertLevel.wdAlertsAll;
        }

        public event ApplicationEvents4_NewDocumentEventHandler DocumentNew;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        /// <summary>
        /// The host's part: show a document's window, bring it to the front, close it.
        /// </summary>
        internal event Action<Document> Shown;
        internal event Action<Document> Activated;
        internal event Action<Document> Closed;

        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; private set; }
        public Window ActiveWindow { get { return ActiveDocument.ActiveWindow; } }
        public Selection Selection { get; private set; }
        public Options Options { get; private set; }
        public CommandBars CommandBars { get; private set; }
        public WdAlertLevel DisplayAlerts { get; set; }

        internal Document New()
        {
            Document document = Show(new Document(this, "Document" + (++m_newCount), ""));
            if (DocumentNew != null)
            {
                DocumentNew(document);
            }
            return document;
        }

        internal Document Open(string fileName)
        {
            string path = FullPath(fileName);
            Document document = Documents.Cast<Document>().FirstOrDefault(d => d.FullName == path);
            if (document != null)
            {
                document.Activate();
                return document;
            }
            document = Show(new Document(this, path, File.ReadAllText(path)));
            if (DocumentOpen != null)
            {
                DocumentOpen(document);
            }
            return document;
        }

        /// <summary>
        /// A rooted path stays as it is written, as Word reports it; a relative one is made full.
        /// </summary>
        internal static string FullPath(string fileName)
        {
            return Path.IsPathRooted(fileName) ? fileName : Path.GetFullPath(fileName);
        }

        /// <summary>
        /// The lines of the other text that this one lacks, after its own; this text when none.
        /// </summary>
        internal static string MergeLines(string own, string other)
        {
            string[] lines = own.Split('\n');
            string[] added = other.Split('\n').Where(line => !lines.Contains(line)).ToArray();
            return added.Length == 0 ? own : String.Join("\n", lines.Where(line => line != "").Concat(added));
        }

        private Document Show(Document document)
        {
            Documents.m_documents.Add(document);
            ActiveDocument = document;
            if (Shown != null)
            {
                Shown(document);
            }
            return document;
        }

        internal void Activate(Document document)
        {
            ActiveDocument = document;
            if (Activated != null)
            {
                Activated(document);
            }
        }

        internal bool Close(Document document, bool save)
        {
            bool cancel = false;
            if (DocumentBeforeClose != null)
            {
                DocumentBeforeClose(document, ref cancel);
            }
            if (cancel)
            {
                return false;
            }
            if (save)
            {
                document.Save();
            }
            Documents.m_documents.Remove(document);
            ActiveDocument = Documents.m_documents.LastOrDefault();
            if (Closed != null)
            {
                Closed(document);
            }
            return true;
        }
    }

    public class Documents : IEnumerable
    {
        private Application m_app;
        internal List<Document> m_documents = new List<Document>();

        internal Documents(Application app)
        {
            m_app = app;
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Only FileName is used: the file is read as plain text and shown whatever ReadOnly or
            // Visible say. A file already open is activated and returned without being read again.
            return m_app.Open((string)FileName);
        }

        public IEnumerator GetEnumerator()
        {
            return m_documents.ToList().GetEnumerator();
        }
    }

    public class Window
    {
        private Document m_document;

        internal Window(Document document)
        {
            m_document = document;
        }

        public string Caption { get { return m_document.Name; } }
    }

    public class Document
    {
        private Application m_app;
        private string m_text;
        internal int m_selectionStart, m_selectionEnd;

        /// <summary>
        /// Raised when the text or the name changes, so that the window shows them.
        /// </summary>
        internal event Action Changed;

        internal Document(Application app, string fullName, string text)
        {
            m_app = app;
            FullName = fullName;
            m_text = text;
            ActiveWindow = new Window(this);
            Hyperlinks = new Hyperlinks(this);
        }

        public string FullName { get; private set; }
        public string Name { get { return FullName.Substring(FullName.LastIndexOfAny(new char[] { '/', '\\' }) + 1); } }
        public Window ActiveWindow { get; private set; }
        public Hyperlinks Hyperlinks { get; private set; }
        /// <summary>
        /// Covers the stored text with no closing paragraph mark, whereas Word's Content always
        /// ends with one.
        /// </summary>
        public Range Content { get { return new Range(this, 0, m_text.Length); } }

        internal string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                if (m_text != value)
                {
                    m_text = value;
                    m_selectionStart = Math.Min(m_selectionStart, m_text.Length);
                    m_selectionEnd = Math.Min(m_selectionEnd, m_text.Length);
                    OnChanged();
                }
            }
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        public void Save()
        {
            // A name that is not rooted, as for a new "Document1", goes through SaveAs and is
            // written under the current directory, where Word would ask for a name instead.
            if (!Path.IsPathRooted(FullName))
            {
                object name = FullName, missing = Type.Missing;
                SaveAs(ref name, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                return;
            }
            File.WriteAllText(FullName, m_text);
        }

        /// <summary>
        /// A name without an extension gets ".doc", as Word does.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            // FileFormat and the other arguments are ignored; the text is written as plain text
            // whatever the extension, unlike Word.
            string path = (string)FileName;
            if (Path.GetExtension(path) == "")
            {
                path += ".doc";
            }
            FullName = Application.FullPath(path);
            File.WriteAllText(FullName, m_text);
            OnChanged();
        }

        /// <summary>
        /// Merges the lines of the other file that this document lacks into it, after its own.
        /// </summary>
        public void Merge(string FileName, ref object MergeTarget, ref object DetectFormatChanges, ref object UseFormattingFrom, ref object AddToRecentFiles)
        {
            // MergeTarget and the other options are ignored, so the result always replaces this
            // document's text, where Word can put it in a new document.
            Text = Application.MergeLines(m_text, File.ReadAllText(FileName));
        }

        public void Activate()
        {
            m_app.Activate(this);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // Only a boxed wdSaveChanges saves; a missing argument closes without saving, where
            // Word would prompt if there were changes.
            m_app.Close(this, SaveChanges is WdSaveOptions && (WdSaveOptions)SaveChanges == WdSaveOptions.wdSaveChanges);
        }

        internal void Replace(int start, int end, string text)
        {
            Text = m_text.Substring(0, start) + text + m_text.Substring(end);
            m_selectionStart = m_selectionEnd = start + text.Length;
        }
    }

    public class Range
    {
        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        internal Document Document { get; private set; }
        internal int Start { get; private set; }
        internal int End { get; private set; }

        public string Text
        {
            get { return Document.Text.Substring(Start, End - Start); }
            set { Document.Replace(Start, End, value); }
        }
    }

    public class Options
    {
        public Options()
        {
            ReplaceSelection = true;
        }

        public bool Overtype { get; set; }
        public bool ReplaceSelection { get; set; }
    }

    /// <summary>
    /// The selection of the active document.
    /// </summary>
    public class Selection
    {
        private Application m_app;

        internal Selection(Application app)
        {
            m_app = app;
        }

        private Document Document { get { return m_app.ActiveDocument; } }

        public WdSelectionType Type
        {
            get { return Document.m_selectionStart == Document.m_selectionEnd ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal; }
        }

        public Range Range { get { return new Range(Document, Document.m_selectionStart, Document.m_selectionEnd); } }

        public void Collapse(ref object Direction)
        {
            if (Direction is WdCollapseDirection && (WdCollapseDirection)Direction == WdCollapseDirection.wdCollapseStart)
            {
                Document.m_selectionEnd = Document.m_selectionStart;
            }
            else
            {
                Document.m_selectionStart = Document.m_selectionEnd;
            }
        }

        /// <summary>
        /// Replaces the selection (with ReplaceSelection) or types in front of it; in overtype mode
        /// the text after the insertion point is typed over.
        /// </summary>
        public void TypeText(string Text)
        {
            int start = Document.m_selectionStart;
            int end = m_app.Options.ReplaceSelection ? Document.m_selectionEnd : start;
            if (m_app.Options.Overtype && start == end)
            {
                end = Math.Min(start + Text.Length, Document.Text.Length);
            }
            Document.Replace(start, end, Text);
        }

        public void TypeParagraph()
        {
            // Paragraphs are separated by "\n" here, whereas Word's text uses "\r" as the
            // paragraph mark.
            TypeText("\n");
        }
    }

    public class Hyperlinks
    {
        private Document m_document;

        internal Hyperlinks(Document document)
        {
            m_document = document;
        }

        /// <summary>
        /// A link on an empty range shows its address there; plain text keeps no link target.
        /// </summary>
        public void _Add(object Anchor, ref object Address, ref object SubAddress)
        {
            Range range = (Range)Anchor;
            // A range that already holds text is left unchanged, where Word would turn that text
            // into a link.
            if (range.Start == range.End)
            {
                m_document.Replace(range.Start, range.End, (string)Address);
            }
        }
    }
}
