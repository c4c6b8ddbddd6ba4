/*
 * Keeps the registered clip control factories and answers two questions from them: whether any
 * factory accepts a given control for a view ID, and which factory should build a new control for
 * a view ID, picked by the ranking each factory reports.
 */
using System.Collections.Generic;

namespace SmartMovie
{
	internal class ClipControlRegister : IClipControlRegister, IPublicInterface
	{
		private readonly List<IClipControlFactory> _factoryList = new List<IClipControlFactory>();

		public string Description
		{
			get
			{
				return "ClipControlRegister";
			}
		}

		/// <summary>
		/// Duplicates are accepted and nothing is ever removed, so a factory added twice is asked
		/// twice.
		/// </summary>
		public void Register(IClipControlFactory factory)
		{
			_factoryList.Add(factory);
		}

		public bool IsControlMatchViewId(object control, string viewId)
		{
			foreach (IClipControlFactory factory in _factoryList)
			{
				if (factory.IsControlMatchViewId(control, viewId))
				{
					return true;
				}
			}
			return false;
		}

		public ITimelineClipControl CreateControl(string viewId)
		{
			MvRanking mvRanking = default(MvRanking);
			IClipControlFactory clipControlFactory = null;
			foreach (IClipControlFactory factory in _factoryList)
			{
				MvRanking ranking = factory.GetRanking(viewId);
				// With >=, a tie goes to the factory registered later. Null is returned when the
				// list is empty or when every ranking falls below default(MvRanking).
				if (ranking >= mvRanking)
				{
					clipControlFactory = factory;
					mvRanking = ranking;
				}
			}
			if (clipControlFactory != null)
			{
				return clipControlFactory.Create();
			}
			return null;
		}
	}
}
