using Security;

namespace RalneFen_Environnement
{
  /// <summary>Ce que les compléments partagent : la session ouverte sur le site web qui vend les plans.</summary>
  public static class GLOBALDATA
  {
    public static SecuredInterface SI;
  }
}
