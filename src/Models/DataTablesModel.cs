/*
 * Holds the request and response shapes of DataTables server-side processing. DataTablesColumn,
 * DataTablesSearch and DataTablesOrder describe what the grid posts, and DataTablesModel is what a
 * controller returns. The property names stay lowercase so they bind to, and serialize as, the
 * plugin's own JSON keys.
 */
using ProyectoCalidad.Domain.Entities;


namespace ProyectoCalidad.WebUI.Models
{
    /// <summary>
    /// Required properties for DataTables server-side processing mode
    /// </summary>
    public class DataTablesModel
    {
        /// <summary>
        /// Echoes the request's draw counter so the client can match this response to the request
        /// it sent.
        /// </summary>
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public int totalRecordsFiltered { get; set; }
        /// <summary>
        /// Typed as object so any row list can be returned.
        /// </summary>
        public object data { get; set; }

        public DataTablesModel(int draw, int recordsTotal, int recordsFiltered, int totalRecordsFiltered, object data)
        {
            this.draw = draw;
            this.recordsTotal = recordsTotal;
            this.recordsFiltered = recordsFiltered;
            this.totalRecordsFiltered = totalRecordsFiltered;
            this.data = data;
        }

        //empty constructor
        public DataTablesModel()
        {

        }
    }
    public class DataTablesSearch
    {
        public string value { get; set; }
        public bool regex { get; set; }
    }
    public class DataTablesColumn
    {
        public string data { get; set; }
        public string name { get; set; }
        public bool searchable { get; set; }
        public bool orderable { get; set; }
        public DataTablesSearch search { get; set; }
    }

    /// <summary>
    /// Any column ordering instruction sent from client-side by DataTables
    /// </summary>
    public class DataTablesOrder
    {
        public string dir { get; set; }
        public int column { get; set; }
    }
}
