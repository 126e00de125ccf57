/*
 * A data-contract entity that adds no members to Entity beyond its own type.
 */
using System.Runtime.Serialization;
using Brimeto.SSM.Contracts;


namespace Brimeto.SSM.Persistence
{
	[DataContract]
	class TombStoneEntity : Entity
	{
		public TombStoneEntity()
		{
		}
	}
}
