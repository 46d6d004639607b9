-- Schema and sample labels of Settings.sdf (see README: sqlite3 Settings.sdf < Settings.sql).
-- Columns read through Convert are NOT NULL with a default; flags are BIT.
CREATE TABLE Settings (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ArtNo NVARCHAR(50) NOT NULL,
    Drucker NVARCHAR(50) NOT NULL,
    [File] NVARCHAR(255) NOT NULL DEFAULT '',
    Bild NVARCHAR(255) NOT NULL DEFAULT '',
    TTPic NVARCHAR(255) NOT NULL DEFAULT '',
    Versatz_H FLOAT NOT NULL DEFAULT 0,
    Versatz_V FLOAT NOT NULL DEFAULT 0,
    Heat INT NOT NULL DEFAULT 0,
    Favorite BIT NOT NULL DEFAULT 0,
    V_Offset BIT NOT NULL DEFAULT 0,
    Stop_Position FLOAT NOT NULL DEFAULT 0,
    Cut BIT NOT NULL DEFAULT 0,
    isCuttable BIT NOT NULL DEFAULT 0,
    hasStop_Position BIT NOT NULL DEFAULT 0,
    Group_Order INT NOT NULL DEFAULT 0,
    [Order] INT NOT NULL DEFAULT 0
);
CREATE TABLE Description (
    ArtNo NVARCHAR(50) NOT NULL,
    L_ID INT NOT NULL,
    Description NVARCHAR(255) NOT NULL DEFAULT '',
    TTText NVARCHAR(500) NOT NULL DEFAULT '',
    Typ NVARCHAR(100) NOT NULL DEFAULT ''
);
CREATE TABLE Own (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    [File] NVARCHAR(255) NOT NULL DEFAULT '',
    Description NVARCHAR(255) NOT NULL DEFAULT '',
    Bild NVARCHAR(255) NOT NULL DEFAULT '',
    Versatz_H FLOAT NOT NULL DEFAULT 0,
    Versatz_V FLOAT NOT NULL DEFAULT 0,
    Drucker NVARCHAR(50) NOT NULL DEFAULT '',
    Heat INT NOT NULL DEFAULT 0
);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('SP-100', 'smartPrinter', 'smartPrinter_SP-100.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 0, 1, 1, 1, 1);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('SP-200', 'smartPrinter', 'smartPrinter_SP-200.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 1, 0, 1, 1, 2);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('TP343-100', 'TP343', 'TP343_TP343-100.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 0, 0, 0, 1, 1);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('TP343-200', 'TP343', 'TP343_TP343-200.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 1, 0, 0, 2, 1);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('TP298-100', 'TP298', 'TP298_TP298-100.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 0, 0, 0, 1, 1);
INSERT INTO Settings (ArtNo, Drucker, [File], Bild, TTPic, V_Offset, isCuttable, hasStop_Position, Group_Order, [Order]) VALUES ('TP298-200', 'TP298', 'TP298_TP298-200.sds', 'pictures\EtickettenRolle.png', 'pictures\EtickettenRolle.png', 1, 0, 0, 2, 1);
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-100', 1, 'SP-100 Etikett 12 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-100', 2, 'SP-100 Label 12 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-100', 3, 'SP-100 Étiquette 12 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-100', 6, 'SP-100 Etiqueta 12 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-100', 9, 'SP-100 Etykieta 12 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-200', 1, 'SP-200 Etikett 25 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-200', 2, 'SP-200 Label 25 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-200', 3, 'SP-200 Étiquette 25 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-200', 6, 'SP-200 Etiqueta 25 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('SP-200', 9, 'SP-200 Etykieta 25 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-100', 1, 'TP343-100 Etikett 12 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-100', 2, 'TP343-100 Label 12 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-100', 3, 'TP343-100 Étiquette 12 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-100', 6, 'TP343-100 Etiqueta 12 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-100', 9, 'TP343-100 Etykieta 12 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-200', 1, 'TP343-200 Etikett 25 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-200', 2, 'TP343-200 Label 25 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-200', 3, 'TP343-200 Étiquette 25 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-200', 6, 'TP343-200 Etiqueta 25 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP343-200', 9, 'TP343-200 Etykieta 25 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-100', 1, 'TP298-100 Etikett 12 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-100', 2, 'TP298-100 Label 12 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-100', 3, 'TP298-100 Étiquette 12 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-100', 6, 'TP298-100 Etiqueta 12 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-100', 9, 'TP298-100 Etykieta 12 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-200', 1, 'TP298-200 Etikett 25 x 9 mm', 'Etikettenrolle, weiß', 'Etiketten');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-200', 2, 'TP298-200 Label 25 x 9 mm', 'Label roll, white', 'Labels');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-200', 3, 'TP298-200 Étiquette 25 x 9 mm', 'Rouleau d''étiquettes, blanc', 'Étiquettes');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-200', 6, 'TP298-200 Etiqueta 25 x 9 mm', 'Rollo de etiquetas, blanco', 'Etiquetas');
INSERT INTO Description (ArtNo, L_ID, Description, TTText, Typ) VALUES ('TP298-200', 9, 'TP298-200 Etykieta 25 x 9 mm', 'Rolka etykiet, biała', 'Etykiety');
UPDATE Settings SET Favorite = 1 WHERE ArtNo IN ('SP-100', 'TP343-100', 'TP298-100');
