/*
 * Names the tables WriteDatabase looks up; member names must equal DataTable.TableName.
 */
namespace DORTAFEN.Migration
{
    public enum TableName
    {
        MachineMaster,
        MaterialMaster,
        MaterialType,
        MaterialThickness,
        MaterialLeadSettings,
        MaterialAlternativeLeadSettings
    }
}
