/*
 * Base for commands that edit one sequence of a document. SetSequence stores the target id, which
 * must be set and IsInitialized must be true before CanDo or Do can succeed. Both route into
 * DoCmd, CanDo as a simulation and Do as a real edit. DoCmd resolves the document and the native
 * sequence, then wraps the subclass's OnDoEditSequence between BeginEdit and EndEdit. It records
 * the document version before and after into _initialVersion and _finalVersion.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using SmartMovie;
using PelriTro;
using vfcore;

namespace SmartMovie
{
    [Serializable]
    abstract partial class BaseSequenceCommand : BaseCommand, ISequenceEditCommand
    {
        public abstract bool IsInitialized { [return: MarshalAs(UnmanagedType.U1)] get; }

        protected NGID _idTargetObject;
        protected Nullable<Int32> _initialVersion = null;
        protected Nullable<Int32> _finalVersion = null;
        public BaseSequenceCommand()
        { }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetSequence(ID seqID)
        {
            // An invalid id is refused and the previous target stays in place.
            if (seqID.IsInvalid()) return false;
            // An id that is not an NGID makes the target null while still returning true, so DoCmd
            // later returns false.
            TargetObjectId = seqID as NGID;
            return true;
        }

        protected NGID TargetObjectId
        {
            get { return _idTargetObject; }
            set { _idTargetObject = value; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool CanDo()
        {
            return DoCmd(true);
        }

        public override void Do()
        {
            DoCmd(false);
        }

        /// <summary>
        /// Edits the target sequence inside an edit of its document: a simulation, or a failed
        /// edit, leaves the sequence as it was; a real one moves the document version on.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool DoCmd(bool simulate)
        {
            DocumentManager manager = DocumentManager.Instance();
            // Any of the three missing pieces gives a null document, so the command reports false
            // without touching the engine.
            DocumentHandle document = (!IsInitialized || TargetObjectId == null || manager == null) ? null : manager.GetDocumentObject(TargetObjectId.DocId);
            if (document == null || !document)
            {
                return false;
            }
            EngineDocument engineDocument = Module1.ResolveNgDocument(document.Obj())->Object;
            using (RtObjectHandle target = new RtObjectHandle())
            using (NativeSequenceHandle sequence = new NativeSequenceHandle())
            {
                // FindObject fills the target handle by object path; the sequence handle then
                // takes that object, and converts to false when it is not a usable sequence.
                Module1.FindObject(Module1.ResolveNgDocument(document.Obj()), TargetObjectId.ObjPath, target.GetHandle());
                sequence.op_Assign((RtObjectRef*)target.GetHandle());
                // A failed lookup returns before BeginEdit, so no edit is ever left open.
                if (!sequence)
                {
                    return false;
                }
                engineDocument.BeginEdit(simulate);
                bool done = false;
                try
                {
                    _initialVersion = (int)engineDocument.Version;
                    done = OnDoEditSequence(sequence.GetPointer());
                }
                finally
                {
                    // The finally block always closes the edit, even when OnDoEditSequence throws;
                    // only a successful real run passes true, so CanDo (simulate true) or a false
                    // result always passes false.
                    _finalVersion = (int)engineDocument.EndEdit(done && !simulate);
                }
                return done;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public abstract unsafe bool OnDoEditSequence(RtObjectRef* iSequence);

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool OnIsSimulateAbsolute() { return true; }
    }
}
