/*
 * Gives the sequence a new aspect type through SetAspect and reports success without checking any
 * outcome.
 */
using System;


using SmartMovie;
namespace SmartMovie
{
	/// <summary>
	/// Summary description for SequenceSetAspectRatioCommand.
	/// </summary>
	[Serializable]
	class SequenceSetAspectRatioCommand : BaseSequenceCommand, ISequenceSetAspectRatioCommand
	{
		
		
		/// <summary>
		/// Stays at the enum's default value when Aspect is never set, because IsInitialized does
		/// not require it.
		/// </summary>
		protected AspectType _aspect;
		

		public SequenceSetAspectRatioCommand ()
		{
		}

		
		
		public override string Description
		{
			get
			{
				return "SequenceSetAspectRatioCommand";
			}
		}
		public override string Name
		{
			get
			{
				return "SequenceSetAspectRatioCommand";
			}
		}
		
		public virtual AspectType Aspect
		{
			set
			{
				_aspect = value;
			}
		}
		
		public override unsafe bool OnDoEditSequence(RtObjectRef* iSequence)
		{
			iSequence->Object.SetAspect(_aspect);
			return true;
		}

		public override bool IsInitialized
		{
			get
			{
				return true;
			}
		}
	}
}
