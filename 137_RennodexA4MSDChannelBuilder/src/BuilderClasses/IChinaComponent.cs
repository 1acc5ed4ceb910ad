/*
 * Lets code holding this interface change a component's mass.
 */
namespace Rennodex.A4MSD.ChannelBuilder.BuilderClasses
{
    public interface IChinaComponent
    {
        void SetMass(double value);
    }
}
