/*
 * Decides whether an Esolver request can run: ProductTransactions and Products are allowed only
 * when BaseHelper.Path has a value, and any other request name is refused.
 */
using CyroNor.Esolver.Requests;
using ERP.Database;
using ERP.Database.Extensions;
using ERP.Domain.Components;
using Infralution.Localization.Wpf;
using System;
using System.IO;

namespace CyroNor.Esolver
{
    public static class CyroNorivityHelper
    {
        public static Boolean CheckRequest(String requestName)
        {
            // Names are compared exactly and case-sensitively, so "products" falls to the default
            // and returns false.
            switch (requestName)
            {
                case "ProductTransactions":
                    return !String.IsNullOrEmpty(BaseHelper.Path);
                case "Products":
                    return !String.IsNullOrEmpty(BaseHelper.Path);
                default:
                    return false;
            }
        }
    }
}
