using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using SmartMovieApi;
using vfcore;

namespace SmartMovie
{
    public partial class ngObject : rtObject
    {
        protected ngObject()
        { }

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
            // The cast throws when rtobject is not an ngObject, so the null check only covers a
            // null argument.
            var target = (ngObject)rtobject;
            if (target != null)
            {
                // The id is copied to the new object before base construction finishes, so the
                // copy keeps the same identity.
                target._id = _id;
            }

            return base.FinishConstruction(rtobject);
        }

        protected ChangeCount _objectVersion;

        public override unsafe void ObjectChanged(NativeObject* pObj, eObjectChangeType ctype, List<object> customChangeInfos)
        {
            // Cached values are refreshed from the native object before the base class raises
            // change notifications, so listeners read current values.
            ExtractValues(pObj);
            base.ObjectChanged(pObj, ctype, customChangeInfos);
        }
    }
}
