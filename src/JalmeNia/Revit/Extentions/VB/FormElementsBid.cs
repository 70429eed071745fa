/*
 * Declares three nested enumerations for FormElementsBid; the class has no logic or state of its
 * own.
 */
using System.Windows.Forms;

namespace JalmeNia.Revit.Extentions.VB
{
	class FormElementsBid
	{

		/// <summary>
		/// Every member has an explicit, distinct value from 0 to 26, so reordering members keeps
		/// their numbers.
		/// </summary>
		internal enum ExitCodes
		{
			None = 0,
			AdjustView = 1,
			PickElement = 2,
			Configuration = 3,
			AnalyseAreas = 4,
			ChooseCategory = 5,
			Changed = 6,
			AnalyseQuantities = 7,
			ConfigureGrouping = 8,
			InsertComponents = 9,
			RoomNumbering = 10,
			SpaceNumbering = 11,
			SetAreaName = 12,
			SetAreaNumber = 13,
			BackToEnergy = 14,
			CalculateThermalLossParameters = 15,
			Loading = 16,
			ReplaceWindowWithWindow = 17,
			ReplaceCurtWallWithWindow = 18,
			ReplaceDoorWithDoor = 19,
			ModifyWindowAssembly = 20,
			ModifyDoorAssembly = 21,
			AddWindowToCurtainWall = 22,
			ResizeAssemblyByWindow = 23,
			ResizeWindowByAssembly = 24,
			DataInit = 25,
			ExplodeWall = 26
		}

		/// <summary>
		/// Values are implicit (Normal 0, FromAnalyseEnergy 1, ModifyEnergy 2), so reordering
		/// changes them.
		/// </summary>
		public enum WorkMode
		{
			Normal,

			FromAnalyseEnergy,

			ModifyEnergy
		}

		/// <summary>
		/// Being private, this enum is usable only inside FormElementsBid.
		/// </summary>
		private enum ModificationModes
		{
			None,
			ChangeValues,
			ChangeMaterial,
			ChangeFamilyType,
			ChangeEnergyGroup
		}
	}
}
