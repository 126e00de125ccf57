/*
 * Maps rows of the Entities table to plain fields for LINQ to SQL, one field per column.
 */
using System;


using System.Data.Linq;

using System.Data.Linq.Mapping;


namespace Brimeto.SSM.Persistence.LinqOM
{
	[Table(Name = "Entities")]
	class SerializedEntity
	{
		[Column(IsPrimaryKey=true)]
		public Guid Id;

		[Column]
		public long UpdateSequence;

		/// <summary>
		/// Columns marked Never are left out of the optimistic concurrency comparison when a row is
		/// updated.
		/// </summary>
		[Column(UpdateCheck = UpdateCheck.Never)]
		public Guid Publisher;

		[Column(UpdateCheck = UpdateCheck.Never)]
		public short UpdateAction;

		[Column(UpdateCheck = UpdateCheck.Never)]
		public byte[]  EntityBlob;

		[Column]
		public short DataContractId;
	}
}
