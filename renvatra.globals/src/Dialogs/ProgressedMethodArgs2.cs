/*
 * Adapts a ProgressedMethodArgs so its second bar looks like an IProgress. Maximum, Value and
 * IsVisible map to Maximum2, Value2 and ShowValue2, while Label and UserCancelled pass straight
 * through to the shared members.
 */
using System;
using RENVATRA.Controls;
using System.Windows.Threading;

namespace RENVATRA.Dialogs {
	public sealed class ProgressedMethodArgs2 : IProgress{
		private ProgressedMethodArgs e;

		internal ProgressedMethodArgs2(ProgressedMethodArgs e){
			this.e=e;
		}

		#region IProgress Members

		string RENVATRA.Controls.IProgress.Label{
			get {return e.Label;}
			set {e.Label=value;}
		}

		double RENVATRA.Controls.IProgress.Maximum{
			get {return e.Maximum2;}
			set {e.Maximum2=value;}
		}

		double RENVATRA.Controls.IProgress.Value{
			get {return e.Value2;}
			set {e.Value2=value;}
		}

		bool RENVATRA.Controls.IProgress.IsVisible{
			get {return e.ShowValue2;}
			set {e.ShowValue2=value;}
		}


		bool RENVATRA.Controls.IProgress.UserCancelled{
			get {return e.UserCancelled;}
		}

		#endregion
	}
}
