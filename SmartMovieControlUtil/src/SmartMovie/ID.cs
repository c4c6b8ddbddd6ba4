using System;

namespace SmartMovie
{
    /// <summary>
    /// Identifies an object of a document. Two ids are equal when their implementation says so;
    /// one instance per process stands for the invalid id.
    /// </summary>
    [Serializable]
    public abstract class ID : IDisposable
    {
        private static ID _invalidId;

        protected ID()
        {
        }

        public static ID InvalidId
        {
            get { return _invalidId; }
        }

        /// <summary>
        /// Makes the given id the invalid one, unless one is set already, and returns the invalid
        /// id in force.
        /// </summary>
        public static ID SetInvalidId(ID invalidId)
        {
            if (_invalidId == null)
            {
                _invalidId = invalidId;
            }
            return _invalidId;
        }

        public abstract bool IsInvalid();

        public virtual void Dispose()
        {
        }

        public static bool operator ==(ID a, ID b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(ID a, ID b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
