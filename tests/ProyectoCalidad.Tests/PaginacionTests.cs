using System.Linq;
using ProyectoCalidad.Models.Paging;
using Xunit;

namespace ProyectoCalidad.Tests
{
    public class PaginacionTests
    {
        static readonly int[] Veinticinco = Enumerable.Range(1, 25).ToArray();

        [Fact]
        public void PaginasPrimeraYUltima()
        {
            var primera = Veinticinco.ToPagedList(0, 10);
            Assert.Equal(3, primera.PageCount);
            Assert.Equal(25, primera.TotalItemCount);
            Assert.Equal(Enumerable.Range(1, 10), primera);
            Assert.True(primera.IsFirstPage && primera.HasNextPage && !primera.HasPreviousPage && !primera.IsLastPage);
            Assert.Equal(1, primera.PageNumber);

            var ultima = Veinticinco.ToPagedList(2, 10);
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, ultima);
            Assert.True(ultima.IsLastPage && ultima.HasPreviousPage && !ultima.HasNextPage && !ultima.IsFirstPage);
            Assert.Equal(3, ultima.PageNumber);

            Assert.Equal(2, Enumerable.Range(1, 20).ToPagedList(0, 10).PageCount);
            Assert.Equal(0, new int[0].ToPagedList(0, 10).PageCount);
        }

        [Fact]
        public void PaginaFueraDeRangoSeAjustaAlExtremo()
        {
            var despues = Veinticinco.ToPagedList(7, 10);
            Assert.Equal(2, despues.PageIndex);
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, despues);

            var antes = Veinticinco.ToPagedList(-1, 10);
            Assert.Equal(0, antes.PageIndex);
            Assert.Equal(Enumerable.Range(1, 10), antes);

            Assert.Empty(new int[0].ToPagedList(3, 10));
        }
    }
}
