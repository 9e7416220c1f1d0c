using PRIBEREN.ERPSystems.Implementations;
using PRIBEREN.Model;

using System;

namespace PRIBEREN.ERPSystems
{
   public class ERPFactory
   {
      
      /// <summary>
      /// speichert die IERPSystem Instanz
      /// </summary>
      static IERPSystem _Client = null;

      /// <summary>
      /// Speichert das Ergebnis des ersten Versuchs eine IERPSystem zu initialisieren. durch das behalten des Resultats wird verhindert, dass bei mehrmaligem Nutzen dieser Klasse immer wieder der selbe Fehler abgelaufen wird, 
      /// sondern beim ersten mal Isses True oder False wird.
      /// </summary>
      readonly static bool _IsERPAvailable = false;

      /// <summary>
      /// gibt true zurück falls es sich um ein ERP perfekt / Egis System handelt (also ERP+ oder ERP++)
      /// </summary>
      public static bool IsERPAvailable { get { return _IsERPAvailable; } }


      static ERPFactory()
      {
         string E;

         // The static constructor probes once without connecting, so IsERPAvailable reflects only
         // whether Init succeeded, not whether a connection works.
         _IsERPAvailable = GetClient(out E, false) != null;
      }

      /// <summary>
      /// liefert eine Instanz von IERPSystem, falls noch unbekannt, wird ein try gestartet. das Ergebnis wurde in der Variablen _IsERPAvailable gespeichert.
      /// </summary>
      public static IERPSystem GetClient(out string ErrorMsg, bool WithConnection)
      {
         ErrorMsg = "";
         // A cached client is reused and Init is never retried; after a failure _Client stays
         // null, so every later call probes both clients again.
         if (_Client == null)
         {
            try
            {
               //1. try ERPlus2
               _Client = new ERPlus2Impl();
               // ERPlus2 is tried first; ERPlus is only attempted when ERPlus2 Init returns false,
               // and ErrorMsg then holds the last attempt's message.
               if (!_Client.Init(out ErrorMsg))
               {
                     //2. try ERPlus
                     _Client = new ERPlusImpl();
                  if (!_Client.Init(out ErrorMsg))
                  {
                        _Client = null;
                  }
               }
            }
            catch (Exception e)
            {
               ErrorMsg = e.Message;
               _Client = null;
            }
         }


         // Connecting is attempted only on request; a failed Connect discards the cached client,
         // so the next call starts the whole Init sequence over.
         if (_Client != null && WithConnection && !_Client.IsConnected())
         {
            if (!_Client.Connect(out ErrorMsg))
               _Client = null;
         }

         return _Client;
      }
   }
}
