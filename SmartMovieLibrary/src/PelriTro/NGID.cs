/*
 * Identifies an object inside a document by a document id and a native object path. Each instance
 * owns its path: every constructor creates it through Init, and disposal deletes it. Child ids
 * copy the parent's path and then append to it. Equality and hashing compare the document id and
 * the path elements, and serialization stores the path as a uint array that is rebuilt by
 * appending a 0-terminated copy. A single shared instance stands for the invalid id.
 */
using System;
using System.Collections.Generic;


using System.Runtime.Serialization;
using System.Security.Permissions;
using SmartMovie;

namespace PelriTro
{
    [Serializable]
    unsafe public partial class NGID : ID, ISerializable, IDisposable
    {
        /// <summary>
        /// Passed through ID.SetInvalidId. IsInvalid compares by reference, so only this very
        /// object counts as invalid, even if another id holds equal values.
        /// </summary>
        private static NGID _invalidID = (NGID)ID.SetInvalidId(new NGID());
        private CObjPath* _pObjPath;
        private uint _docId;

        private NGID() : base()
        {
            Init();
        }

        public NGID(uint docId)
        {
            Init();
            _docId = docId;
        }

        unsafe public NGID(uint docId, uint* plzObjPath)
        {
            Init();
            _docId = docId;

            // A first element of 0 means an empty list; this is the same terminator the
            // serialization constructor appends.
            if (*plzObjPath != 0)
            {
                Module1.AppendObjPath(_pObjPath, plzObjPath);
            }
            System.GC.KeepAlive(this);
        }

        unsafe public NGID(uint docId, CObjPath* ObjPath)
        {
            Init();
            // Copies the caller's path into this id's own path, so the caller keeps ownership of
            // ObjPath.
            CopyObjPath(ObjPath, _pObjPath);
            _docId = docId;
        }

        public static new NGID InvalidId
        {
            get
            {
                NGID rtn = ID.InvalidId as NGID;
                if (rtn == null)
                {
                    rtn = _invalidID;
                }
                return rtn;
            }
        }

        /// <summary>
        /// An NGID or subclass comes back as it is, and an invalid id of another ID type maps to
        /// the shared invalid NGID. Any other ID throws.
        /// </summary>
        public static NGID FromID(ID other)
        {
            if (typeof(NGID).IsAssignableFrom(other.GetType()))
            {
                return (NGID)other;
            }
            if (other.IsInvalid())
            {
                return _invalidID;
            }
            throw new InvalidOperationException("Wrong ID implementation!");
        }

        /// <summary>
        /// The new id belongs to the same document and gets a copy of this path with childPath
        /// appended. This id's own path is not changed.
        /// </summary>
        public NGID CreateChildId(CObjPath* childPath)
        {
            NGID toReturn = new NGID();
            toReturn._docId = _docId;
            CopyObjPath(_pObjPath, toReturn._pObjPath);
            Module1.AppendObjPath(toReturn._pObjPath, childPath);
            System.GC.KeepAlive(this);
            return toReturn;
        }

        public NGID CreateChildId(CObjID* childUID)
        {
            NGID toReturn = new NGID();
            toReturn._docId = _docId;
            CopyObjPath(_pObjPath, toReturn._pObjPath);
            Module1.AppendObjPath(toReturn._pObjPath, childUID);
            System.GC.KeepAlive(this);

            return toReturn;
        }

        public bool IsRoot()
        {
            // An id whose path is empty is a root.
            bool rtn = Module1.GetObjPathLength(_pObjPath) == 0;
            System.GC.KeepAlive(this);
            return rtn;
        }

        public uint DocId
        {
            get
            {
                return _docId;
            }
        }

        public override bool IsInvalid()
        {
            return ReferenceEquals(this, _invalidID);
        }

        public override bool Equals(object obj)
        {
            NGID other = obj as NGID;
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Ids that are different objects are equal when their document id and every path
            // element match; GetHashCode uses the same values, so equal ids hash alike.
            return _docId == other._docId && ObjPathEquals(_pObjPath, other._pObjPath);
        }

        public override int GetHashCode()
        {
            // Example: docId 5 with path [2, 3] gives (5*31+2)*31+3 = 4870. Long paths wrap around
            // in the default unchecked context.
            int hash = (int)_docId;
            for (int i = 0; i < Module1.GetObjPathLength(_pObjPath); i++)
            {
                hash = hash * 31 + (int)Module1.GetObjPathElement(_pObjPath, i);
            }
            return hash;
        }

        /// <summary>
        /// The native path of this id, owned by it.
        /// </summary>
        public CObjPath* ObjPath
        {
            get
            {
                return _pObjPath;
            }
        }

        private static bool ObjPathEquals(CObjPath* a, CObjPath* b)
        {
            int length = Module1.GetObjPathLength(a);
            if (length != Module1.GetObjPathLength(b))
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (Module1.GetObjPathElement(a, i) != Module1.GetObjPathElement(b, i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the document id and the path's ids.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The native path is flattened into plain uint values so that the stored data holds no
            // pointers.
            uint[] path = new uint[Module1.GetObjPathLength(_pObjPath)];
            for (int i = 0; i < path.Length; i++)
            {
                path[i] = Module1.GetObjPathElement(_pObjPath, i);
            }
            info.AddValue("DocId", _docId);
            info.AddValue("ObjPath", path);
        }

        protected NGID(SerializationInfo info, StreamingContext context)
        {
            Init();
            _docId = info.GetUInt32("DocId");
            uint[] path = (uint[])info.GetValue("ObjPath", typeof(uint[]));
            // A trailing 0 is appended as the terminator that AppendObjPath looks for. fixed pins
            // the array while the native code reads it.
            fixed (uint* ids = new List<uint>(path) { 0 }.ToArray())
            {
                Module1.AppendObjPath(_pObjPath, ids);
            }
        }

        public virtual uint GetDocID()
        {
            return _docId;
        }

        /// <summary>
        /// Changing the document id changes Equals and GetHashCode, so an id already stored as a
        /// dictionary key no longer hashes to its bucket.
        /// </summary>
        public virtual void ReplaceDocID(uint docId)
        {
            _docId = docId;
        }

        private void Init()
        {
            _pObjPath = Module1.NewObjPath();
            System.GC.KeepAlive(this);
        }

        unsafe private void CopyObjPath(CObjPath* src, CObjPath* dst)
        {
            // Note the order of arguments: the engine call takes the destination first.
            Module1.AssignObjPath(dst, src);
            System.GC.KeepAlive(this);
        }

        // the part of Dispose() that only executes during explicitly triggered disposal of resources
        private void DisposeManaged()
        {
            DisposeUnmanaged();
        }

        // the part of Dispose() that only executes during explicitly triggered disposal of resources or garbage collector triggered finalization of references
        private void DisposeUnmanaged()
        {
            // The null check and the reset to null make a second Dispose do nothing.
            if (_pObjPath != null)
            {
                Module1.DeleteObjPath(_pObjPath);
            }
            _pObjPath = null;
            System.GC.KeepAlive(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DisposeManaged();
            else
                DisposeUnmanaged();
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
