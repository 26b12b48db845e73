/*
 * Carries one pending document's details (identifier, type, series, number, value, date, entity
 * tax number, customer name, line GUID and void flag) together with its list of receipts. Both
 * constructors start ListaRecibos as an empty list, so callers can add receipts without a null
 * check.
 */
using System;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;

namespace Faturacao.ExternalServices.Domain
{
public class DetalheDocPendendes
{
    public string IdDoc { get; set; }
    public double Valor { get; set; }
    public string TipoDoc { get; set; }
    public string Serie { get; set; }
    public int Numero { get; set; }
    public string NifEntidade { get; set; }
    public DateTime DataDoc { get; set; }
    public List<Recibos> ListaRecibos { get; set; }
    public string LinhaGuid { get; set; }
    public string NomeCliente { get; set; }
    public bool Anulado { get; set; }
    public DetalheDocPendendes()
    {
        TipoDoc = "";
        Serie = "";
        NifEntidade = "";
        IdDoc = "";
        // The default date is 1900-01-01 rather than DateTime.MinValue.
        DataDoc = new DateTime(1900, 1, 1);
        ListaRecibos = new List<Recibos>();
        LinhaGuid = "";
        NomeCliente = "";
        Anulado = false;
    }

    /// <summary>
    /// Numero and Valor are only set here; the parameterless constructor leaves both at 0.
    /// </summary>
    public DetalheDocPendendes(DateTime DataDoc, string Id, string TipoDoc, string Serie, int Numero, double valor, string Nif, string LinhaGuid, string NomeCliente, bool _anulado)
    {
        this.TipoDoc = TipoDoc;
        this.Serie = Serie;
        this.NifEntidade = Nif;
        IdDoc = Id;
        this.Numero = Numero;
        this.DataDoc = DataDoc;
        this.Valor = valor;
        this.LinhaGuid = LinhaGuid;
        this.NomeCliente = NomeCliente;
        this.Anulado = _anulado;
        ListaRecibos = new List<Recibos>();
    }
}
}
