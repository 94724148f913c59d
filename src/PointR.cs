namespace UtilsRoot
{
    //Ponto de referência: coordenadas em graus e nome
    class PointR
    {
        public double Latitude;
        public double Longitude;
        public string Nome;

        public PointR(double Latitude, double Longitude, string Nome)
        {
            this.Latitude = Latitude;
            this.Longitude = Longitude;
            this.Nome = Nome;
        }
    }
}
