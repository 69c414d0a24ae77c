/*
 * Contract for types that can check their format and fix it.
 */
namespace WelnoRio.Base
{
    public interface ICheckFormat
    {
        void CheckFormat();
        void FixFormat();
    }
}
