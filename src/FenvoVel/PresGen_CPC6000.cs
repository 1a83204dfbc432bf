/*
 * Inherits everything from PresGen_CPC; PressureGen calls PresGen_CPC directly for this type.
 */
namespace FenvoVel
{
    public class PresGen_CPC6000 : PresGen_CPC
    {
    }
}
