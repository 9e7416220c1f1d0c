/*
 * Wraps project records of an outside type that is reached only through reflection. Initialize
 * must run first. It caches the Type and the PropertyInfos for ProjectName, ProjectNumber and
 * Completed in static fields shared by all callers, and clears them again if any is missing.
 * Create then copies those three values from a source object into a new ProjectItem. It returns
 * null when not initialized, when the source's type differs, or when reading fails.
 */
using System;
using System.Reflection;

namespace PRIBEREN.ERPSystems.Implementations
{
   /// <summary>
   /// speichert einen Projekt-Datensatz. wird verwendet bei der Auswertung der ProjectList.
   /// </summary>
   class ProjectItem
   {
      /// <summary>
      /// The exact type that the cached PropertyInfos belong to; Create compares each source
      /// against it.
      /// </summary>
      static Type _OriginalType = null;
      static PropertyInfo _ProjectNameProp = null;
      static PropertyInfo _ProjectNumberProp = null;
      static PropertyInfo _CompletedProp = null;

      static bool _IsInitialized = false;
      public static bool IsInitialized { get { return _IsInitialized;  } }

      /// <summary>
      /// liefert true, falls alle PropertyInfos initialisiert wurden (und eine Instanz des Typs zum Testen möglich wäre.)
      /// </summary>
      static bool ArePropertyInfosInitialized()
      {
         // Type.GetProperty returns null for a name the type does not have, so any missing
         // property makes this false.
         return _OriginalType != null && _ProjectNameProp != null && _ProjectNumberProp != null  && _CompletedProp != null;
      }

      
      static void ResetPropertyInfos()
      {
         _ProjectNameProp = null;
         _ProjectNumberProp = null;
         _CompletedProp = null;
         _OriginalType = null;
      }

      static void ReadPropertyInfos(Type t)
      {
         _OriginalType = t;
         _ProjectNameProp = t.GetProperty("ProjectName");
         _ProjectNumberProp = t.GetProperty("ProjectNumber");  
         _CompletedProp = t.GetProperty("Completed");
      }

      /// <summary>
      /// initialisiert die PropertyInfos des ExternObjects-Types
      /// </summary>
      /// <param name="t"></param>
      /// <returns>True, falls alle Properties initialisiert wurden und ein Testen des Typs möglich wäre.</returns>
      public static bool Initialize(Type t, out string errorMsg)
      {
         errorMsg = string.Empty;
         if (t != null)
         {
            ReadPropertyInfos(t);
            if (!ArePropertyInfosInitialized())
            {
               errorMsg = "Can't get Properties of type ProjectItem";
               _IsInitialized = false;
            }
            else
            {
               _IsInitialized = true;
            }
         }
         else
         {
            errorMsg = "Can't get ProjectItem type";
            _IsInitialized = false;
         }

         // On failure, all cached infos are cleared, so a partly read type cannot be left behind.
         if (!IsInitialized)
            ResetPropertyInfos();

         return IsInitialized;
      }

      /// <summary>
      /// Erstelle eine Instanz des Projekt-Typen
      /// </summary>
      public static ProjectItem Create(Object source)
      {
         if (!IsInitialized)
            return null;

         // The type must match exactly, so a derived type is rejected too. The source must not be
         // null, because GetType runs before the try block.
         if (source.GetType() != _OriginalType)
            return null;

         ProjectItem projItem = null;
         try
         {
            // A null or non-string name or number becomes an empty string. A null or non-bool
            // Completed throws in the cast, and the empty catch then leaves projItem null. Only
            // these three properties are filled, and the rest keep their defaults.
            projItem = new ProjectItem()
            {
               ProjectNumber = _ProjectNumberProp.GetValue(source) as string ?? string.Empty,
               ProjectName = _ProjectNameProp.GetValue(source) as string ?? string.Empty,
               Completed = (bool)_CompletedProp.GetValue(source)
            };
         }
         catch
         { }
         return projItem;
      }

      /// <summary>
      /// Protected, so instances outside subclasses come only from Create.
      /// </summary>
      protected ProjectItem()
      {
      }

      public string ProjectNumber { get; set; }
      public string ProjectName { get; set; }
      public int ProjectType { get; set; }
      public string ClientMatchcode { get; set; }
      public DateTime StartDate { get; set; }
      public DateTime EndDate { get; set; }
      public string Technician { get; set; }
      public string ProjectLeader { get; set; }
      public bool Completed { get; set; }
   }
}
