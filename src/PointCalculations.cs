/*
 * Works on latitude and longitude in degrees: great-circle distance in km, the compass sector of
 * one point seen from another, and the row of tPontoReferencia or tCidade nearest a point. Both
 * lookups share LinhaMaisProxima. It scans every row through OSS on dbZalnoNo, keeps the closest
 * and returns its columns in select order, which the callers convert by position.
 */
using System;

namespace UtilsRoot
{
    //Cálculos sobre coordenadas em graus: distância, direção e o ponto de referência ou a cidade mais próxima
    class PointCalculations
    {
        /// <summary>
        /// Mean Earth radius, which makes distance return kilometres.
        /// </summary>
        private const double RaioTerraKm = 6371.0;
        /// <summary>
        /// Eight 45-degree sectors clockwise from north, so index 2 is east and index 6 is west.
        /// </summary>
        private static readonly string[] Direcoes = { "N", "NE", "L", "SE", "S", "SO", "O", "NO" };

        private static double Radianos(double Graus)
        {
            return Graus * Math.PI / 180.0;
        }

        //distância em km pelo círculo máximo (haversine)
        public static double distance(PointR Ponto1, PointR Ponto2)
        {
            double dLat = Radianos(Ponto2.Latitude - Ponto1.Latitude);
            double dLon = Radianos(Ponto2.Longitude - Ponto1.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(Radianos(Ponto1.Latitude)) * Math.Cos(Radianos(Ponto2.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Example: 0.01 degree of longitude at latitude -23.5475 gives about 1.02 km.
            return RaioTerraKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        //onde está o ponto visto da referência: N NE L SE S SO O NO
        public static string DeterminaDirecao(PointR Ponto, PointR Referencia)
        {
            double Lat1 = Radianos(Referencia.Latitude);
            double Lat2 = Radianos(Ponto.Latitude);
            double dLon = Radianos(Ponto.Longitude - Referencia.Longitude);
            double Rumo = Math.Atan2(Math.Sin(dLon) * Math.Cos(Lat2),
                Math.Cos(Lat1) * Math.Sin(Lat2) - Math.Sin(Lat1) * Math.Cos(Lat2) * Math.Cos(dLon)) * 180.0 / Math.PI;
            // Atan2 gives -180..180. Adding 360 and taking % 360 maps that to 0..360, and /45 with
            // rounding picks the nearest sector. The final % 8 folds 360 back to north: 350 gives
            // 7.78, which rounds to 8, which is index 0.
            return Direcoes[(int)Math.Round((Rumo + 360.0) % 360.0 / 45.0) % 8];
        }

        //valores da linha de sql (Latitude, Longitude, ...) mais próxima do ponto; Raio recebe a distância dela
        private static object[] LinhaMaisProxima(string sql, PointR Ponto, ref double Raio)
        {
            object[] Linha = null;
            OSS Q = new OSS(sql, "dbZalnoNo");
            try
            {
                while (Q.dr.Read())
                {
                    double Distancia = distance(Ponto, new PointR(Convert.ToDouble(Q.dr["Latitude"]), Convert.ToDouble(Q.dr["Longitude"]), ""));
                    // The first row is always taken, so the incoming Raio is no search limit.
                    // Later rows replace it only when strictly closer, so a tie keeps the earlier
                    // row. With no rows, Raio is unchanged and null is returned.
                    if ((Linha == null) || (Distancia < Raio))
                    {
                        Linha = new object[Q.dr.FieldCount];
                        Q.dr.GetValues(Linha);
                        Raio = Distancia;
                    }
                }
            }
            finally
            {
                // Closes the reader and the connection even when a row fails to convert.
                Q.Dispose();
            }
            return Linha;
        }

        public static PointR ReferenciaMaisProxima(PointR Ponto, ref double Raio)
        {
            object[] Linha = LinhaMaisProxima("SELECT Latitude, Longitude, Nome FROM tPontoReferencia", Ponto, ref Raio);
            if (Linha == null)
                return null;
            return new PointR(Convert.ToDouble(Linha[0]), Convert.ToDouble(Linha[1]), Linha[2].ToString());
        }

        public static PointF CidadeMaisProxima(PointF Ponto)
        {
            double Raio = 0;
            object[] Linha = LinhaMaisProxima("SELECT Latitude, Longitude, Cidade, UF FROM tCidade", new PointR(Ponto.Latitude, Ponto.Longitude, ""), ref Raio);
            if (Linha == null)
                return null;
            return new PointF(Convert.ToDouble(Linha[0]), Convert.ToDouble(Linha[1]), Linha[2].ToString(), Linha[3].ToString());
        }
    }
}
