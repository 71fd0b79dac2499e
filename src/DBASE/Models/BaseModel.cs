/*
 * Declares the audit fields shared by models: integer key, creation, modification and deletion
 * stamps, and a deletion flag.
 */
using System;
namespace Faturacao.DBASE.Models{
	public interface BaseModel
	{
		int ID { get; set; }
        string CreatedBy { get; set; }
		DateTime CreatedOn { get; set; }
		
		string ModifiedBy { get; set; }
		DateTime? ModifiedOn { get; set; }

        string DeletedBy { get; set; }
		DateTime? DeletedOn { get; set; }
        bool Deleted { get; set; }
	}
}
