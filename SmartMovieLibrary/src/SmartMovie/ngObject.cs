/*
 * Wraps a document object and caches its name, unique name, type, version and metadata from the
 * native object. The id-taking constructor reads these once. ObjectChanged rereads them before
 * passing the change on to the base class. FinishConstruction copies the id into another ngObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using PelriTro;
using vfcore;

namespace SmartMovie
{
    public partial class ngObject : rtObject
    {
        protected ngObject()
        { }

        /// <summary>
        /// The document object with the given id, its values read from the native object.
        /// </summary>
        public unsafe ngObject(NGID id, NativeObject* pObj)
            : base(pObj)
        {
            _id = id;
            ExtractValues(pObj);
        }

        private string _name;
        private string _uniqueName;
        private ObjectType _objectType;
        private Dictionary<string, string> _metadata = new Dictionary<string, string>();

        public string Name
        {
            get { return _name; }
        }

        public string UniqueName
        {
            get { return _uniqueName; }
        }

        public ObjectType ObjectType
        {
            get { return _objectType; }
        }

        /// <summary>
        /// An empty string when the object has no such tag.
        /// </summary>
        public string GetMetadata(string tagName)
        {
            string value;
            // Tags are matched exactly as stored in the copied dictionary.
            return _metadata.TryGetValue(tagName, out value) ? value : string.Empty;
        }

        /// <summary>
        /// An empty native object (a deleted one) leaves the last values in place.
        /// </summary>
        protected unsafe void ExtractValues(NativeObject* pObj)
        {
            // A null pointer is handled like an empty object.
            EngineObject native = pObj == null ? null : pObj->Object;
            if (native == null)
            {
                return;
            }
            _name = native.Name;
            _uniqueName = native.UniqueName;
            _objectType = native.Type;
            _objectVersion = new ChangeCount(native.Version);
            // The copy is a snapshot, so the cached metadata changes only when ExtractValues runs
            // again.
            _metadata = new Dictionary<string, string>(native.Metadata);
        }

        public ChangeCount Version
        {
            get { return _objectVersion; }
        }

        protected NGID _id;
        public  NGID Id
        {
            get { return _id; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool FinishConstruction(rtObject rtobject)
        {
            // A non-ngObject argument makes this cast throw, so the null check only covers a null
            // argument.
            var target = (ngObject)rtobject;
            if (target != null)
            {
                target._id = _id;
            }

            return base.FinishConstruction(rtobject);
        }

        protected ChangeCount _objectVersion;

        public override unsafe void ObjectChanged(NativeObject* pObj, eObjectChangeType ctype, List<object> customChangeInfos)
        {
            // Refreshing first means the base class handles the change with current cached values.
            ExtractValues(pObj);
            base.ObjectChanged(pObj, ctype, customChangeInfos);
        }
    }
}
