/*
 * Entity Framework implementation for CargoComite. A per-instance context serves the query and the
 * Find lookup, and Guardar inserts or updates.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFCargoComiteRepository : ICargoComiteRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<CargoComite> CargoComite => context.CargoComite;

        public CargoComite GetCargoComiteById(int id) => context.CargoComite.Find(id);

        public void GuardarCargoComite(CargoComite cargoComite)
        {
            // CargoComiteID 0 inserts directly. Otherwise Find decides: a found row takes the new
            // values through SetValues, and a missing one is inserted.
            CargoComite dbEntry = cargoComite.CargoComiteID == 0 ? null : context.CargoComite.Find(cargoComite.CargoComiteID);
            if (dbEntry == null) context.CargoComite.Add(cargoComite);
            else context.Entry(dbEntry).CurrentValues.SetValues(cargoComite);
            context.SaveChanges();
        }
    }
}
