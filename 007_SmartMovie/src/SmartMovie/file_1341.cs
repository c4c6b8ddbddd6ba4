using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SmartMovie {
/// <summary>
/// Factory that backs MTime with doubles; the special values are shared instances, not new ones.
/// </summary>
public class CMTimeFactory : IMTimeFactory {
	private static CMTimeFactory _instance;
	private IMTimeImplementation _zeroImp;
	private IMTimeImplementation _unassignedImp;
	private IMTimeImplementation _pinfinityImp;
	private IMTimeImplementation _minfinityImp;

	public static void Unregister() {
	}

	public virtual IMTimeImplementation Create(IMTimeImplementation implementation) {
		IMTimeImplementation result = new CMTimeImplementation_Double(implementation);
		return result;
	}

	public virtual IMTimeImplementation Create(double time) {
		IMTimeImplementation result = new CMTimeImplementation_Double(time);
		return result;
	}

	public virtual IMTimeImplementation Create() {
		IMTimeImplementation result = new CMTimeImplementation_Double();
		return result;
	}

	/// <summary>
	/// Returns the same shared zero instance on every call, so callers must not mutate it.
	/// </summary>
	public virtual IMTimeImplementation CreateZero() {
		IMTimeImplementation result = _zeroImp;
		return result;
	}

	public virtual IMTimeImplementation CreateUnassigned() {
		IMTimeImplementation result = _unassignedImp;
		return result;
	}

	public virtual IMTimeImplementation CreatePInfinity() {
		IMTimeImplementation result = _pinfinityImp;
		return result;
	}

	public virtual IMTimeImplementation CreateMInfinity() {
		IMTimeImplementation result = _minfinityImp;
		return result;
	}

	private CMTimeFactory() {
		// The shared values are captured once, in the private constructor run by the static
		// constructor.
		_zeroImp = CMTimeImplementation_Double.Zero();
		_unassignedImp = CMTimeImplementation_Double.Unassigned();
		_pinfinityImp = CMTimeImplementation_Double.PInfinity();
		_minfinityImp = CMTimeImplementation_Double.MInfinity();
	}

	static CMTimeFactory() {
		_instance = new CMTimeFactory();
	}

	private static CMTimeFactory Instance() {
		CMTimeFactory result = _instance;
		return result;
	}
}

[Serializable]
public class CMTimeImplementation_Double : IMTimeImplementation, ISerializable {
	private double _mtimeValue;
	private static CMTimeImplementation_Double _zero;
	private static CMTimeImplementation_Double _unassigned;
	private static CMTimeImplementation_Double _pinfinity;
	private static CMTimeImplementation_Double _minfinity;

	protected CMTimeImplementation_Double(SerializationInfo info, StreamingContext context) {
		if (info == null) {
			throw new ArgumentNullException("info");
		}
		// Reads back the key written by GetObjectData; both must keep the "DoubleValue" name.
		double num = (double)info.GetValue("DoubleValue", typeof(double));
		_mtimeValue = num;
	}

	public CMTimeImplementation_Double(IMTimeImplementation implementation) {
		// The cast throws InvalidCastException if the implementation is not double-based.
		_mtimeValue = ((CMTimeImplementation_Double)implementation)._mtimeValue;
	}

	public CMTimeImplementation_Double(double time) {
		_mtimeValue = time;
	}

	public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
		if (info == null) {
			throw new ArgumentNullException("info");
		}
		info.AddValue("DoubleValue", _mtimeValue);
	}

	public virtual object Clone() {
		// Clone copies the double into a new instance instead of sharing it.
		object result = new CMTimeImplementation_Double((IMTimeImplementation)this);
		return result;
	}

	public virtual double OperatorDouble() {
		double result = _mtimeValue;
		return result;
	}

	/// <summary>
	/// Does nothing for the double representation.
	/// </summary>
	public virtual void PositiveSign() {
	}

	public static IMTimeImplementation Zero() {
		IMTimeImplementation result = _zero;
		return result;
	}

	public static IMTimeImplementation Unassigned() {
		IMTimeImplementation result = _unassigned;
		return result;
	}

	public static IMTimeImplementation PInfinity() {
		IMTimeImplementation result = _pinfinity;
		return result;
	}

	public static IMTimeImplementation MInfinity() {
		IMTimeImplementation result = _minfinity;
		return result;
	}
}

}
