/*
 * A versioned document of objects addressed by ID from a root; Refresh returns change info, and
 * Changed raises notifications.
 */
using System;
using System.Collections.Generic;

namespace SmartMovie
{
    public interface IDocument
    {
        bool IsValid { get; }

        uint DocumentId { get; }
        uint DocumentVersion { get; }

        ID RootObjectId { get; }

        IObjectSnapshot GetObject(ID objectId);

        List<ObjectChangedInfo> Refresh();
        event EventHandler<DocumentChangedEventArgs> Changed;
    }
}
