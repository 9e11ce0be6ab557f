/*
 * Builds URLs and backslash-separated paths for the module's resources. The URL helpers call the
 * shell's Paths with this class's type, which identifies the module. The ToPhysical methods take a
 * module-relative part from those URLs, place it under the protected root path and turn every
 * slash into a backslash. No method checks that a file exists.
 */
using System;
using System.IO;
using EPiServer.Shell;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// A helper class for VisitorGroups Criteria Pack module
    /// </summary>
    public static class ModuleHelper
    {
        /// <summary>
        /// Public URL Virtual Path prefix
        /// </summary>
        public const string PublicVirtualPath = "/util" + "/VisitorGroupsCriteriaPack/";

        /// <summary>
        /// Virtual path to the module root folder from the application root
        /// </summary>
        public static string MyModulePath
        {
            get
            {
                // An empty relative path yields the module's root URL.
                return Paths.ToResource(typeof(ModuleHelper), string.Empty);
            }
        }

        /// <summary>
        /// Return full path to the specified virtual path in the Util/VisitorGroupsCriteriaPack folder
        /// </summary>
        /// <param name="virtualPath">Path relative to the /ClientResources/ folder under module root folder</param>
        public static String ToClientResource(String virtualPath)
        {
            return Paths.ToClientResource(typeof(ModuleHelper), virtualPath);
        }

        /// <summary>
        /// Return full path to the specified virtualpath
        /// </summary>
        /// <param name="virtualPath">virtual path</param>
        public static String ToResource(String virtualPath)
        {
            return Paths.ToResource(typeof(ModuleHelper), virtualPath);
        }

        /// <summary>
        /// Return Full Path to Virtual Path on server
        /// </summary>
        /// <remarks>
        /// Convert to Path with Path separator as backspace '\'
        /// For HttpContext.Application.MapPath(), RegisterClientScriptInclude(), RegisterStartupScript() and BuildManager.GetCompiledType()
        /// </remarks>
        /// <param name="virtualpath">Protected VPP</param> 
        /// <returns>Full Path to File</returns>
        public static String ToPhysicalVPP(String virtualpath)
        {
            // Joins the two parts with a backslash, then converts every forward slash, so a root
            // of R and an input of x/y.js give R\x\y.js.
            return String.Format("{0}\\{1}", Paths.ProtectedRootPath, virtualpath).Replace('/', '\\');
        }

        /// <summary>
        /// Return Full Path to Virtual Path of ClientResources folder on the server
        /// </summary>
        /// <remarks>
        /// Convert to Path with Path separator as backspace '\'
        /// For HttpContext.Application.MapPath(), RegisterClientScriptInclude(), RegisterStartupScript() and BuildManager.GetCompiledType()
        /// </remarks>
        /// <param name="virtualpath">Protected VPP</param> 
        /// <returns>Full Path</returns>
        public static String ToPhysicalVPPResource(String virtualpath)
        {
            // Strips the protected root path from the module's resource URL so it is not added
            // twice, combines the rest with the input, and passes the result to ToPhysicalVPP.
            // Replace removes every occurrence of the root. An input starting with a slash makes
            // Path.Combine return the input alone, which drops the module part.
            return ModuleHelper.ToPhysicalVPP(Path.Combine(ModuleHelper.ToResource("").Replace(Paths.ProtectedRootPath, ""), virtualpath)).Replace('/', '\\');
        }

        /// <summary>
        /// Return Full Path to Virtual Path of ClientResources folder on the server
        /// </summary>
        /// <remarks>
        /// Convert to Path with Path separator as backspace '\'
        /// For HttpContext.Application.MapPath(), RegisterClientScriptInclude(), RegisterStartupScript() and BuildManager.GetCompiledType()
        /// </remarks>
        /// <param name="virtualpath">Public VPP</param> 
        /// <returns>Full Path</returns>
        public static String ToPhysicalVPPClientResource(String virtualpath)
        {
            // Same steps as ToPhysicalVPPResource, but starting from the module's client-resource
            // URL instead of its root URL.
            return ModuleHelper.ToPhysicalVPP(Path.Combine(ModuleHelper.ToClientResource("").Replace(Paths.ProtectedRootPath, ""), virtualpath)).Replace('/', '\\');
        }
    }
}
