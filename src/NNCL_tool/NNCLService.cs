namespace NNCLcl
{
    //type of Program's services field, which nothing uses yet
    class NNCLService
    {
    }
}
