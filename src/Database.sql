CREATE TABLE MBTKULLANICILAR (KULLANICIADI NVARCHAR(50), SIFRE NVARCHAR(50), AKTIF BIT);

CREATE TABLE GarantiAsamalari (
    MusteriKodu NVARCHAR(50), Unvan NVARCHAR(200), IadeTarihi DATETIME,
    StokKodu NVARCHAR(50), StokAdi NVARCHAR(200), GarantiAciklama NVARCHAR(500),
    IadeAciklama1 NVARCHAR(500), IadeSaglamArizali1 NVARCHAR(50), IadeIslemDurumu1 NVARCHAR(50),
    TedarikciyeGidenAciklama NVARCHAR(500), TedarikciyeGidenIadeAciklama2 NVARCHAR(500),
    TedarikciyeGidenIadeSaglamArizali2 NVARCHAR(50), TedarikciyeGidenIadeIslemDurumu2 NVARCHAR(50),
    TedarikcidenGelenIadeAciklama NVARCHAR(500), TedarikcidenGelenIadeAciklama3 NVARCHAR(500),
    TedarikcidenGelenIadeSaglamArizali3 NVARCHAR(50), TedarikcidenGelenIadeIslemDurumu3 NVARCHAR(50),
    MusteriyeGidenIadeAciklama NVARCHAR(500), MusteriyeGidenIadeAciklama4 NVARCHAR(500),
    MusteriyeGidenIadeSaglamArizali4 NVARCHAR(50)
);

CREATE VIEW view_GarantiAsamalariTakibi AS SELECT * FROM GarantiAsamalari;
