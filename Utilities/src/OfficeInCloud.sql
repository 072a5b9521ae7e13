CREATE TABLE Credentials (Email TEXT, [Password] TEXT);
CREATE TABLE FileLinks (ID INTEGER PRIMARY KEY AUTOINCREMENT, GoogleDocID TEXT, LocalFileName TEXT);
CREATE TABLE RegisteredContact (FirstName TEXT, LastName TEXT, Email TEXT);
