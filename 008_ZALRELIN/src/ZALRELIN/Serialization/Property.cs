namespace ZALRELIN.Serialization
{
}
