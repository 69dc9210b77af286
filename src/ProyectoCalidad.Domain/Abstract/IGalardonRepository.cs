/*
 * Contract for Galardonado records returned as enumerables rather than queryables, so further LINQ
 * runs in memory. Results can be filtered by a nullable award or organismo id or by a version
 * string, and an asynchronous save returns a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IGalardonRepository
    {
        IEnumerable<Galardonado> GetAll { get; }
        IEnumerable<Galardonado> GetAllByPremioId(int? premioId);
        IEnumerable<Galardonado> GetAllByOrganismoId(int? organismoId);
        IEnumerable<Galardonado> GetAllByVersion(string version);
        Galardonado GetById(int? id);
        Task<bool> GuardarAsync(Galardonado galardonado);
    }
}
