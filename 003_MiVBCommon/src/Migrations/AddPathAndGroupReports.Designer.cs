namespace MiVBCommon.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class AddPathAndGroupReports : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPathAndGroupReports));
        
        string IMigrationMetadata.Id
        {
            get { return "202106172205504_AddPathAndGroupReports"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
