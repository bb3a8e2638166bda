/*
 * Declares a flat, all-string record for following a customer's warranty return through its
 * stages. The record starts with customer and stock identity and carries a separate group of
 * description, intact-or-faulty and status fields for each of the four stages named in the
 * comments. The numeric suffixes 1 to 4 on property names tie each field to its stage.
 */
namespace WebAPI.Models
{
    public class GarantiTakibiModel
    {
        /// <summary>
        /// This has the same name as the view column the controller filters on.
        /// </summary>
        public string MusteriKodu { get; set; }
        public string Unvan { get; set; }

        // Stok ve Ürün Bilgileri
        public string StokKodu { get; set; }
        public string StokAdi { get; set; }
        //Giden Garanti Modülü
        public string GarantiAciklama { get; set; }
        //1.Aşama Gelen Garanti Aşaması
        public string IadeAciklama1 { get; set; }
        /// <summary>
        /// The suffix 1 marks this as the stage one intact-or-faulty value.
        /// </summary>
        public string IadeSaglamArizali1 { get; set; }
        public string IadeIslemDurumu1 { get; set; }

        //2.Aşama Tedarikçiye Giden Garanti Aşaması
        public string TedarikciyeGidenAciklama { get; set; }
        /// <summary>
        /// Stage two fields carry the TedarikciyeGiden prefix plus the suffix 2.
        /// </summary>
        public string TedarikciyeGidenIadeAciklama2 { get; set; }
        public string TedarikciyeGidenIadeSaglamArizali2 { get; set; }
        public string TedarikciyeGidenIadeIslemDurumu2 { get; set; }

        //3.Tedarikçiden Gelen Garanti Aşaması
        public string TedarikcidenGelenIadeAciklama { get; set; }
        /// <summary>
        /// TedarikcidenGelenIadeAciklama and TedarikcidenGelenIadeAciklama3 are separate properties
        /// and hold separate values.
        /// </summary>
        public string TedarikcidenGelenIadeAciklama3 { get; set; }
        public string TedarikcidenGelenIadeSaglamArizali3 { get; set; }
        public string TedarikcidenGelenIadeIslemDurumu3 { get; set; }

        //4.Müşteriye Giden Garanti Aşaması
        public string MusteriyeGidenIadeAciklama { get; set; }
        /// <summary>
        /// Stage four repeats the pattern with the MusteriyeGiden prefix and the suffix 4.
        /// </summary>
        public string MusteriyeGidenIadeAciklama4 { get; set; }
        public string MusteriyeGidenIadeSaglamArizali4 { get; set; }
    }
}
