/*
 * Contract for Funcionario records: a queryable set and a save call that takes no userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IFuncionariosRepository
    {
        IQueryable<Funcionario> Funcionarios { get; }
        void GuardarFuncionario(Funcionario funcionario);
    }
}
