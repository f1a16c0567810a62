namespace MiVBCommon.TransformMigrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class TransformInitial : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TransformInitial));
        
        string IMigrationMetadata.Id
        {
            get { return "202210040457392_TransformInitial"; }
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
