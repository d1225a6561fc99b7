-- Server API (newseeserver.aspx): the key of encrypted request packages (DBAccessPageUrl.GetServerConfig; none = the default key).
CREATE TABLE System_ServerConfig (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EncryptKey  varchar(100) NULL
)
GO
