/*
 * Reads and saves officials through a per-instance context.
 */
using System.Linq;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFFuncionarioRepository : IFuncionariosRepository
    {
        private EFDbContext context = new EFDbContext();

        public IQueryable<Funcionario> Funcionarios => context.Funcionario;

        public void GuardarFuncionario(Funcionario funcionario)
        {
            // A FuncionarioID of 0 skips the lookup and inserts; a nonzero ID with no stored row
            // is inserted as well rather than failing.
            Funcionario dbEntry = funcionario.FuncionarioID == 0 ? null : context.Funcionario.Find(funcionario.FuncionarioID);
            if (dbEntry == null) context.Funcionario.Add(funcionario);
            else context.Entry(dbEntry).CurrentValues.SetValues(funcionario);
            context.SaveChanges();
        }
    }
}
