/*
 * Collects every Material element in a Revit document, optionally filtered by a predicate.
 * FetchMaterial returns the first match, or null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;


namespace SelveNia.Adapter.R2022.Helpers
{
    public static class DocumentExtensions
    {
        public static IEnumerable<Material> FetchMaterials(this Document document)
        {
            // ToElements loads all materials at once; the predicate overloads then filter that
            // list lazily as it is enumerated.
            return new FilteredElementCollector(document).OfClass(typeof(Material)).ToElements().Cast<Material>();
        }
              
        public static IEnumerable<Material> FetchMaterials(this Document document, Func<Material, bool> predicate)
        {
            return document.FetchMaterials().Where(predicate);
        }
        
        public static Material FetchMaterial(this Document document, Func<Material, bool> predicate)
        {
            return document.FetchMaterials().FirstOrDefault(predicate);
        }
    }
}
