/*
 * A city's latitude and longitude in degrees with its name and region, filled by CidadeMaisProxima
 * from the tCidade columns in order.
 */
namespace UtilsRoot
{
    //Cidade: coordenadas em graus, nome e região (UF)
    class PointF
    {
        public double Latitude;
        public double Longitude;
        public string Cidade;
        public string Regiao;

        public PointF(double Latitude, double Longitude, string Cidade, string Regiao)
        {
            this.Latitude = Latitude;
            this.Longitude = Longitude;
            this.Cidade = Cidade;
            this.Regiao = Regiao;
        }
    }
}
