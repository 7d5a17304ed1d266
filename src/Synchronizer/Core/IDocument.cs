/*
 * IDocument exposes a document's keys and their dependencies. Changes go through an
 * IDocumentEditor from CreateDocumentEditor, whose SaveChanges returns an IDocument holding the
 * edits.
 */
namespace NorveVia.Platform.Localization.Build.Synchronizer.Core
{
  public interface IDocument
  {
    System.Collections.Generic.IEnumerable<Key> Keys { get; }
    KeyDependencies GetKeyDependencies(Key key);
    IDocumentEditor CreateDocumentEditor();
  }

  public interface IDocumentEditor
  {
    int EditCount { get; }
    void AddKey(Key key);
    void InsertKey(Key position, Key key);
    void UpdateKey(Key key);
    void RemoveKey(Key key);
    IDocument SaveChanges();
  }
}
