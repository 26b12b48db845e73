/*
 * Carries one line of sales statistics: entity, NIF, document type, series and number, quantity,
 * totals with and without VAT, VAT rate and value, month and product family. The nested Mapa type
 * names each available map by code, description and TipoMapa, and GetMapas returns the fixed set
 * of four.
 */
using System.Collections.Generic;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.Helpers;
using System.Resources;

namespace Faturacao.ExternalServices.Domain
{
    public class EstatisticaVendas
    {

        #region | MAPAS |

        public class Mapa
        {
            /// <summary>
            /// Members take the implicit values 0 to 3 in the order listed, so reordering them
            /// changes any stored or compared numeric value.
            /// </summary>
            public enum TipoMapa
            {
                SerieArtigo,
                ArtigoDocumento,
                EntidadeArtigo,
                FamiliaArtigo
            }

            public string Codigo { get; set; }

            public string Descricao { get; set; }

            public TipoMapa Tipo { get; set; }

            public Mapa(string codigo, string descricao, TipoMapa tipo)
            {
                Codigo = codigo;
                Descricao = descricao;
                Tipo = tipo;
            }

        }

        /// <summary>
        /// Builds a new list on every call, so callers may change it without affecting later calls.
        /// The order is series, article/document, entity, family.
        /// </summary>
        public List<Mapa> GetMapas()
        {
            return new List<Mapa>()
            {
                new Mapa("ESTA0009", "Série/Artigo", Mapa.TipoMapa.SerieArtigo),
                new Mapa("ESTA0002", "Artigo/Documento", Mapa.TipoMapa.ArtigoDocumento),
                new Mapa("ESTA0001", "Entidade/Artigo", Mapa.TipoMapa.EntidadeArtigo),
                new Mapa("ESTF0003", "Família/Artigo", Mapa.TipoMapa.FamiliaArtigo)
            };
        }

        #endregion

        public string Descricao { get; set; }

        public double TotalLinha { get; set; }

        public string TipoDoc { get; set; }

        public string Serie { get; set; }

        public string NumDoc { get; set; }

        public string Entidade { get; set; }

        public string IdDoc { get; set; }

        public string NIF { get; set; }

        public string Referencia { get; set; }

        public double TaxaIva { get; set; }

        public double ValorIva { get; set; }

        public double TotalSemIva { get; set; }

        /// <summary>
        /// Desconto is not set by either constructor and stays 0 unless assigned afterwards.
        /// </summary>
        public double Desconto { get; set; }

        public double Quantidade { get; set; }

        public int Mes { get; set; }

        public string Familia { get; set; }


        public EstatisticaVendas()
        {
        }

        /// <summary>
        /// Parameters are positional and many share a type, so callers must follow this order
        /// exactly. Swapping totalSemIva and totalLinha, or any two strings, compiles without
        /// error.
        /// </summary>
        public EstatisticaVendas(
            string entidade
            , string nif
            , string idDoc
            , string tipoDoc
            , string serie
            , string numDoc
            , double totalSemIva
            , double quant
            , string descricaoLinha
            , double totalLinha
            , string referencia
            , double taxaIva
            , double valorIva
            , int mes
            , string familia
        )
        {
            Entidade = entidade;
            IdDoc = idDoc;
            TipoDoc = tipoDoc;
            Serie = serie;
            NumDoc = numDoc;
            TotalSemIva = totalSemIva;
            Quantidade = quant;
            TotalLinha = totalLinha;
            Descricao = descricaoLinha;
            NIF = nif;
            Referencia = referencia;
            TaxaIva = taxaIva;
            ValorIva = valorIva;
            Mes = mes;
            Familia = familia;
        }
    }
}
