/*
 * Names the bundle's packages, one value per product and architecture; PackageManager maps the
 * engine's package ids to these values.
 */
namespace inFlowInstaller.Common
{
    /// <summary>
    /// The bundle's packages, as PackageManager maps their ids.
    /// </summary>
    public enum Packages
    {
        /// <summary>
        /// Values are numbered from zero in declaration order, so inserting a member shifts the
        /// number of every member after it.
        /// </summary>
        CrystalReports2010_x64,
        CrystalReports2010_x86,
        DotNetFramework35,
        DotNetFramework46,
        inFlowSetup_x64,
        inFlowSetup_x86,
        SQL2005_x64,
        SQL2005_x86,
        SQL2008R2_x64,
        SQL2008R2_x86,
        SQL2014_x64,
        SQL2014_x86,
        SQLLocalDB_x64,
        SQLLocalDB_x86,
        WindowsInstaller45_Server2003_X86,
        WindowsInstaller45_Server2003_XP_X64,
        WindowsInstaller45_Vista_Server2008_X64,
        WindowsInstaller45_Vista_Server2008_X86,
        WindowsInstaller45_XP_X86
    }
}
