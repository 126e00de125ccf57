/*
 * Numbers the built-in data contracts; these values become the DataContracts table ids.
 */
namespace Brimeto.SSM.Persistence
{
	enum KnownEntityContract
	{
		Point = 1,
		Station = 2,
		StationSetup = 3,
		RelativeFilePath = 4,
		TombStone = 5,
		Image = 6,
	}
}
