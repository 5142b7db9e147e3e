/*
 * Base for row-backed models; the reader constructor fills ModelAttribute-marked properties from
 * the current row.
 */
using System.Data.SqlClient;

namespace Belmeto.Data
{
    public class Model
    {
        public bool IsModelBatchUpdating;

        public Model()
        {
        }

        public Model(SqlDataReader row)
        {
            this.SetDataFrom(row);
        }
    }
}
