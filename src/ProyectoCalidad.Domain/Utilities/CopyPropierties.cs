/*
 * Builds a new target object and copies into it each readable source property whose same-named
 * target property is writable and of a compatible type.
 */
using System.Linq;

namespace ProyectoCalidad.Domain.Utilities
{
    public static class CopyPropierties
    {
        public static TTarget Convert<TSource, TTarget>(TSource source) where TTarget : new()
        {
            var target = new TTarget();
            // A null source gives a default-constructed target, never null.
            if (source == null) return target;
            foreach (var origen in typeof(TSource).GetProperties().Where(p => p.CanRead))
            {
                var destino = typeof(TTarget).GetProperty(origen.Name);
                // An int source fills an int? target, but an int? source is skipped for an int
                // target.
                if (destino != null && destino.CanWrite && destino.PropertyType.IsAssignableFrom(origen.PropertyType))
                    destino.SetValue(target, origen.GetValue(source));
            }
            return target;
        }
    }
}
