/*
 * Contract for types that run a data quality check on themselves.
 */
namespace WelnoRio.Base
{
    public interface IDataQualityCheck
    {
        void CheckQuality();
    }
}
