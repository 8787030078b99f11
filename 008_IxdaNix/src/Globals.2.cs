namespace IxdaNix
{
}
