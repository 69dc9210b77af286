/*
 * Holds a decimal Total keyed by the integer IpID.
 */
using ProyectoCalidad.Domain.Entities;
using System;
using System.Collections.Generic;

namespace ProyectoCalidad.WebUI.Models
{
    public class PuntuacionTotalPorInstitucion : System.Collections.IEnumerable
    {
        public decimal Total { get; set; }

        public int IpID { get; set; }
        /// <summary>
        /// Implements IEnumerable only nominally: enumerating an instance, for example with
        /// foreach, throws NotSupportedException.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }
}
