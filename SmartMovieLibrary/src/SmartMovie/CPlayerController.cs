/*
 * Creates players from either a file path or a document id, and carries the data of one
 * document-change event. CDocumentChangedEventArgs copies the caller's change list at
 * construction, so later edits to that list do not show, and it hands out only a read-only view.
 */
using System.Collections.Generic;

namespace SmartMovie {
internal class CPlayerController : IPlayerController {
	public virtual IPlayer CreatePlayer(string filePath) {
		Player player = new Player();
		player.SetFile(filePath);
		return player;
	}

	public virtual IPlayer CreatePlayer(uint docID) {
		Player player = new Player();
		player.SetDocument(docID);
		return player;
	}

	public virtual string Description {
		get {
			return "Player Controller";
		}
	}
}

public class CDocumentChangedEventArgs : DocumentChangedEventArgs {
	private List<ObjectChangedInfo> _changes;
	private uint _documentVersion;
	private DocumentChangeType _changeType;

	public CDocumentChangedEventArgs(uint version, DocumentChangeType changeType, List<ObjectChangedInfo> changes) {
		_changes = new List<ObjectChangedInfo>();
		// InsertRange throws ArgumentNullException when changes is null.
		_changes.InsertRange(0, changes);
		_changeType = changeType;
		_documentVersion = version;
	}

	public override IList<ObjectChangedInfo> ChangedObjectIds {
		get {
			return _changes.AsReadOnly();
		}
	}

	public override uint DocumentVersion {
		get {
			return _documentVersion;
		}
	}

	public override DocumentChangeType ChangeType {
		get {
			return _changeType;
		}
	}
}

}
