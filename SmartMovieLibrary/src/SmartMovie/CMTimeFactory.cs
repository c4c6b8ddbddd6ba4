/*
 * Supplies MTime's arithmetic through a process-wide CMTimeFactory that Register publishes as
 * IMTimeFactory. Every value the factory hands out is a CMTimeImplementation_Double holding one
 * double. The zero, unassigned and infinity values are shared static instances that are returned
 * as-is, so mutating one through Add, NegativeSign or the like would change it for every holder;
 * Truncated and Aligned clone first for that reason. Each binary operation casts its operand to
 * CMTimeImplementation_Double, so mixing in another IMTimeImplementation throws
 * InvalidCastException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SmartMovie {
public class CMTimeFactory : IMTimeFactory {
	private static CMTimeFactory _instance;
	private IMTimeImplementation _zeroImp;
	private IMTimeImplementation _unassignedImp;
	private IMTimeImplementation _pinfinityImp;
	private IMTimeImplementation _minfinityImp;

	/// <summary>
	/// Publishes the factory, so MTime computes through it.
	/// </summary>
	public static void Register() {
		PublicInterface.Publish<IMTimeFactory>(Instance());
	}

	public static void Unregister() {
	}

	/// <summary>
	/// Copies the double out of the given value, so later changes to either side stay separate.
	/// </summary>
	public virtual IMTimeImplementation Create(IMTimeImplementation implementation) {
		return new CMTimeImplementation_Double(implementation);
	}

	public virtual IMTimeImplementation Create(double time) {
		return new CMTimeImplementation_Double(time);
	}

	public virtual IMTimeImplementation Create() {
		return new CMTimeImplementation_Double();
	}

	public virtual IMTimeImplementation CreateZero() {
		return _zeroImp;
	}

	public virtual IMTimeImplementation CreateUnassigned() {
		return _unassignedImp;
	}

	public virtual IMTimeImplementation CreatePInfinity() {
		return _pinfinityImp;
	}

	public virtual IMTimeImplementation CreateMInfinity() {
		return _minfinityImp;
	}

	/// <summary>
	/// Caches the four shared special values once, so CreateZero and its siblings allocate nothing.
	/// </summary>
	private CMTimeFactory() {
		_zeroImp = CMTimeImplementation_Double.Zero();
		_unassignedImp = CMTimeImplementation_Double.Unassigned();
		_pinfinityImp = CMTimeImplementation_Double.PInfinity();
		_minfinityImp = CMTimeImplementation_Double.MInfinity();
	}

	/// <summary>
	/// Runs before the type is first used, so Instance never returns null.
	/// </summary>
	static CMTimeFactory() {
		_instance = new CMTimeFactory();
	}

	private static CMTimeFactory Instance() {
		return _instance;
	}
}

[Serializable]
public class CMTimeImplementation_Double : IMTimeImplementation, ISerializable {
	/// <summary>
	/// NaN means unassigned, and ±infinity stand for the MTime infinities.
	/// </summary>
	private double _mtimeValue;
	private static CMTimeImplementation_Double _zero;
	private static CMTimeImplementation_Double _unassigned;
	private static CMTimeImplementation_Double _pinfinity;
	private static CMTimeImplementation_Double _minfinity;

	/// <summary>
	/// Unassigned is NaN, and the infinities are the double ones.
	/// </summary>
	static CMTimeImplementation_Double() {
		_zero = new CMTimeImplementation_Double(0.0);
		_unassigned = new CMTimeImplementation_Double();
		_pinfinity = new CMTimeImplementation_Double(double.PositiveInfinity);
		_minfinity = new CMTimeImplementation_Double(double.NegativeInfinity);
	}

	public CMTimeImplementation_Double() {
		_mtimeValue = double.NaN;
	}

	/// <summary>
	/// Reads the key that GetObjectData writes; the two names must stay in step.
	/// </summary>
	protected CMTimeImplementation_Double(SerializationInfo info, StreamingContext context) {
		if (info == null) {
			throw new ArgumentNullException("info");
		}
		_mtimeValue = (double)info.GetValue("DoubleValue", typeof(double));
	}

	public CMTimeImplementation_Double(IMTimeImplementation implementation) {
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
		return new CMTimeImplementation_Double(this);
	}

	public virtual double OperatorDouble() {
		return _mtimeValue;
	}

	public virtual void PositiveSign() {
	}

	/// <summary>
	/// Throws InvalidCastException for any implementation other than this class.
	/// </summary>
	private static double Value(IMTimeImplementation other) {
		return ((CMTimeImplementation_Double)other)._mtimeValue;
	}

	/// <summary>
	/// Unassigned equals unassigned, as double.Equals treats NaN.
	/// </summary>
	public virtual bool IsEqualTo(IMTimeImplementation other) {
		return _mtimeValue.Equals(Value(other));
	}

	/// <summary>
	/// As with double, every ordering test returns false when either side is unassigned (NaN).
	/// </summary>
	public virtual bool IsGreater(IMTimeImplementation other) {
		return _mtimeValue > Value(other);
	}

	public virtual bool IsGreaterEqual(IMTimeImplementation other) {
		return _mtimeValue >= Value(other);
	}

	public virtual bool IsSmaller(IMTimeImplementation other) {
		return _mtimeValue < Value(other);
	}

	public virtual bool IsSmallerEqual(IMTimeImplementation other) {
		return _mtimeValue <= Value(other);
	}

	public virtual void Add(IMTimeImplementation other) {
		_mtimeValue += Value(other);
	}

	public virtual void NegativeSign() {
		_mtimeValue = -_mtimeValue;
	}

	public virtual void Subtract(IMTimeImplementation other) {
		_mtimeValue -= Value(other);
	}

	public virtual void Multiply(IMTimeImplementation other) {
		_mtimeValue *= Value(other);
	}

	public virtual void Divide(IMTimeImplementation other) {
		// Follows double rules rather than throwing: 5 / 0 gives +infinity, and 0 / 0 gives NaN,
		// which then reads as unassigned.
		_mtimeValue /= Value(other);
	}

	/// <summary>
	/// Steps by 1.0 time unit, not by one frame.
	/// </summary>
	public virtual void Increment() {
		_mtimeValue++;
	}

	public virtual void Decrement() {
		_mtimeValue--;
	}

	/// <summary>
	/// False for unassigned and for zero; the infinities count as true.
	/// </summary>
	public virtual bool OperatorBool() {
		return IsAssigned() && _mtimeValue != 0.0;
	}

	/// <summary>
	/// Unlike IsSmaller, CompareTo orders NaN below every number, so unassigned sorts first.
	/// </summary>
	public virtual int Compare(IMTimeImplementation other) {
		return _mtimeValue.CompareTo(Value(other));
	}

	/// <summary>
	/// Hashes the same double that IsEqualTo compares, so equal times give equal values.
	/// </summary>
	public virtual int Crc() {
		return _mtimeValue.GetHashCode();
	}

	public virtual IMTimeImplementation Truncated(double frameLength) {
		return ((CMTimeImplementation_Double)Clone()).Trunc(frameLength);
	}

	/// <summary>
	/// Cuts this time down to a whole number of frames; an unassigned or infinite time stays.
	/// </summary>
	public virtual IMTimeImplementation Trunc(double frameLength) {
		if (IsAssigned() && !IsInfinity()) {
			// Floor rounds toward minus infinity: with frameLength 0.5, 1.3 gives 2.6, then 2,
			// then 1.0, while -0.3 gives -0.6, then -1, then -0.5. A frameLength of zero yields
			// NaN, so the time becomes unassigned.
			_mtimeValue = Math.Floor(_mtimeValue / frameLength) * frameLength;
		}
		return this;
	}

	/// <summary>
	/// Math.Round rounds halves to even: with frameLength 0.5, 1.25 gives 2.5, which rounds to 2,
	/// and 0.75 gives 1.5, which also rounds to 2.
	/// </summary>
	public virtual long FrameAligned(double frameLength) {
		return (long)Math.Round(_mtimeValue / frameLength);
	}

	public virtual IMTimeImplementation Aligned(double frameLength) {
		return ((CMTimeImplementation_Double)Clone()).Align(frameLength);
	}

	/// <summary>
	/// Moves this time to the nearest frame boundary; an unassigned or infinite time stays.
	/// </summary>
	public virtual IMTimeImplementation Align(double frameLength) {
		if (IsAssigned() && !IsInfinity()) {
			// Only reached for a finite, assigned time, so the long cast in FrameAligned always
			// gets a real number here.
			_mtimeValue = FrameAligned(frameLength) * frameLength;
		}
		return this;
	}

	public virtual bool IsInfinity() {
		return double.IsInfinity(_mtimeValue);
	}

	public virtual bool IsMInfinity() {
		return double.IsNegativeInfinity(_mtimeValue);
	}

	public virtual bool IsPInfinity() {
		return double.IsPositiveInfinity(_mtimeValue);
	}

	public virtual bool IsAssigned() {
		return !double.IsNaN(_mtimeValue);
	}

	public static IMTimeImplementation Zero() {
		return _zero;
	}

	public static IMTimeImplementation Unassigned() {
		return _unassigned;
	}

	public static IMTimeImplementation PInfinity() {
		return _pinfinity;
	}

	public static IMTimeImplementation MInfinity() {
		return _minfinity;
	}
}

}
