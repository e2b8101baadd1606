/*
 * Flag values for what a credit covers; Music combines Tune and Setting.
 */
using System;

namespace LANROTOR.Legacy {
	[Flags]
	public enum CreditType {
		Unknown		= 0,
		Text		= 0x1,
		Tune		= 0x2,
		Setting		= Tune * 2,
		Music		= Setting | Tune,
	}
}
