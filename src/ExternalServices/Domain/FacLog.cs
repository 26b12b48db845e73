/*
 * Plain log entry whose constructor starts it with id 0, empty text, user 0 and the current local
 * time in Data.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class FacLog
    {
        private int _Id;
        private string _log;
        private DateTime _Data;
        private int _FKUtilizador;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public string log
        {
            get { return _log; }
            set { _log = value; }
        }

        public DateTime Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public int FKUtilizador
        {
            get { return _FKUtilizador; }
            set { _FKUtilizador = value; }
        }

        public FacLog()
        {
            Id = 0;
            log = "";
            Data = DateTime.Now;
            FKUtilizador = 0;
        }
    }
}
