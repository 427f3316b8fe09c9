// Stand-in for ActiproSoftware's document management (outside UI library): the recent documents
// list shown in the ribbon's application menu, kept in memory and serialised as text.
using System;
using System.Collections.Generic;
using System.Text;

namespace ActiproSoftware.Windows.DocumentManagement
{
    /// <summary>A document in the recent list.</summary>
    public interface IDocumentReference
    {
        Uri Location { get; }
    }

    internal class DocumentReference : IDocumentReference
    {
        public DocumentReference(Uri location)
        {
            Location = location;
        }

        public Uri Location { get; }
    }

    /// <summary>
    /// Keeps the recent documents, most recent first. Serialize writes one absolute URI per line;
    /// Deserialize replaces the list with the lines it reads.
    /// </summary>
    public class RecentDocumentManager
    {
        private readonly List<IDocumentReference> documents = new List<IDocumentReference>();

        /// <summary>Puts the document at the top of the list (moving it there if already listed).</summary>
        public void NotifyDocumentOpened(Uri location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            documents.RemoveAll(d => d.Location == location);
            documents.Insert(0, new DocumentReference(location));
        }

        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IDocumentReference d in documents)
                sb.Append(d.Location.OriginalString).Append('\n');
            return sb.ToString();
        }

        public void Deserialize(string data)
        {
            documents.Clear();
            foreach (string line in data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Uri uri;
                if (Uri.TryCreate(line, UriKind.Absolute, out uri))
                    documents.Add(new DocumentReference(uri));
            }
        }
    }
}
