/*
 * Contract for CargoComite records: query all, find one by id, and save a new or existing entry.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ICargoComiteRepository
    {
        IQueryable<CargoComite> CargoComite { get; }
        CargoComite GetCargoComiteById(int id);
        void GuardarCargoComite(CargoComite cargoComite);
    }
}
