using System;

namespace Com.Apple.DTConfigKit
{
	// To mark a document as an IDocument we give it a set of properties.

	// Every document must expose whether it is allowed to save over itself.
	// Every document must expose whether it has unsaved changes since it was last saved or opened.
	// Every document must expose a file URI - may be a nonfile scheme (blank untitled doc)
	// A concrete doc can implement save and saveto its uri
	public interface IDocument
		{
				/// <summary>
				/// When this is false, plain Save should be disabled until SaveTo assigns a new
				/// location.
				/// </summary>
				bool AllowsSaving {get;} // read-only - if false, disable save functions until someone does saveAs
				/// <summary>
				/// Payloads set this through their owning profile whenever a watched property
				/// changes.
				/// </summary>
				bool IsDirty {get; set;}
				/// <summary>
				/// This may hold a non-file scheme for an untitled document that has never been
				/// saved.
				/// </summary>
				System.Uri FileUri{get;set;} // read-write - set after a file is opened, an untitled doc is made or saveas is done.
				string FileExtension {get;}
				string DefaultFileName {get;}
				string DefaultFileExtension {get;}
				string DefaultFileDialogFilter {get;}
				void Save(); // saves to the document's uri
				/// <summary>
				/// After a successful call, FileUri points at newUri.
				/// </summary>
				void SaveTo(string newUri); // saves to a new uri and changes the uri to it
		}
}
