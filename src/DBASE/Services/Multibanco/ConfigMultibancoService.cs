/*
 * Manages the stored configurations of the Multibanco reference providers and maps the active
 * configuration to a provider object. A static dictionary, built lazily, holds one instance of
 * each known provider keyed by its service name. GetConfiguracoes makes sure each provider in that
 * dictionary has a stored row, creating missing rows from the provider's own config structure.
 * Saving any configuration clears the dictionary, so the next lookup builds fresh provider
 * instances. GetConfiguracao<T> turns a row's JSON back into a typed object.
 */
using Faturacao.DBASE.Models.Multibanco;
using Faturacao.ExternalServices.Multibanco;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE.Services.Multibanco
{
    public class ConfigMultibancoService : BaseService
    {
        /// <summary>
        /// Shared by all instances. Null means the provider dictionary has to be rebuilt.
        /// </summary>
        public static Dictionary<string, IReferenciasMultibanco> DefaultServices = null;

        public int SaveConfiguracao(ConfigMultibanco info, string utilizador)
        {
            info = Save(info, utilizador);
            // Drops the cached providers so that later lookups start from new instances.
            DefaultServices = null;
            return info.ID;
        }

        public List<ConfigMultibanco> GetConfiguracoes()
        {
            List<ConfigMultibanco> lstConfigs = Get<ConfigMultibanco>();
            // SaveConfiguracao below nulls the static cache. dct still refers to the same
            // dictionary, so the loop keeps enumerating it unchanged.
            Dictionary<String, IReferenciasMultibanco> dct = this.GetDictServicosDefault();
            foreach (KeyValuePair<string, IReferenciasMultibanco> obj in dct)
            {
                if(!lstConfigs.Exists(x => x.Servicename == obj.Key))
                {
                    // ID 0 marks a new row. The config structure comes from the provider, and the
                    // dictionary key becomes the service name.
                    ConfigMultibanco confTypeMultibanco = new ConfigMultibanco(0, obj.Value.GetObjectConfigStruct(), obj.Key);
                    confTypeMultibanco.ID = SaveConfiguracao(confTypeMultibanco, "Automático");
                    lstConfigs.Add(confTypeMultibanco);
                }
            }
            return lstConfigs;
        }

        public IReferenciasMultibanco GetService()
        {
            ConfigMultibanco ConfMultibanco = GetConfiguracaoAtiva();
            // Returns null when no configuration is active or when its service name matches none
            // of the known providers.
            if (ConfMultibanco == null) return null;
            Dictionary<string, IReferenciasMultibanco> dictServicosDefault = GetDictServicosDefault();
            if (!dictServicosDefault.ContainsKey(ConfMultibanco.Servicename)) return null;
            // Returns the shared cached instance, not a new object per call.
            IReferenciasMultibanco service = dictServicosDefault[ConfMultibanco.Servicename];

            return service;
        }
        /// <summary>
        /// The configuration marked active, or null.
        /// </summary>
        public ConfigMultibanco GetConfiguracaoAtiva()
        {
            // With more than one active row, which one comes first is not fixed, because the query
            // has no ordering.
            return Get<ConfigMultibanco>(x => x.Ativo).FirstOrDefault();
        }

        /// <summary>
        /// The stored configuration object of type T (found by its class name), or null when none is stored.
        /// </summary>
        public T GetConfiguracao<T>() where T : class
        {
            // Only the short class name is compared. Two types with the same name in different
            // namespaces therefore match the same row.
            string classname = typeof(T).Name;
            ConfigMultibanco conf = Get<ConfigMultibanco>(x => x.Classname == classname).FirstOrDefault();
            if (conf == null || string.IsNullOrEmpty(conf.JsonModel)) return null;
            return ServiceStack.Text.JsonSerializer.DeserializeFromString<T>(conf.JsonModel);
        }

        #region Funções Auxiliares
        /// <summary>
        /// Função que irá buscar o dictionário com os serviços multibanco
        /// for: key => IReferenciasMultibanco
        /// </summary>
        /// <returns> Dictionary<string, IReferenciasMultibanco> </returns>
        private Dictionary<string, IReferenciasMultibanco> GetDictServicosDefault()
        {
            if (DefaultServices != null) return DefaultServices;
            Dictionary<string, IReferenciasMultibanco> dictServicesMB = new Dictionary<string, IReferenciasMultibanco>();
            IFThenpayAPIservice ifThenPAY = new IFThenpayAPIservice();
            // Each provider is keyed by the name it reports. If two report the same name, the
            // later one replaces the earlier.
            dictServicesMB[ifThenPAY.GetServiceName()] = ifThenPAY;

            EupagoService eupago = new EupagoService();
            dictServicesMB[eupago.GetServiceName()] = eupago;

            IZIPayAPIService zipay = new IZIPayAPIService();
            dictServicesMB[zipay.GetServiceName()] = zipay;
            DefaultServices = dictServicesMB;
            return dictServicesMB;
        }
        #endregion
    }
}
