-- The resource database that ESpotter reads its lexicons and patterns from.
-- The build makes ESpotterResources.mdb from this file (sqlite3), beside each program that uses it.

CREATE TABLE TableSchema (TableVa TEXT, TableTypeVa TEXT, PrecisionTableVa TEXT, AddressTableVa TEXT, TypeTableVa TEXT, PNTableVa TEXT);
INSERT INTO TableSchema VALUES ('Lexicon', 'Lexicon', 'LexiconPrecision', 'Address', 'EntityType', 'PNPattern');
INSERT INTO TableSchema VALUES ('Pattern', 'Pattern', 'PatternPrecision', 'Address', 'EntityType', 'PNPattern');

CREATE TABLE LexiconPrecision (PrecisionNo INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE PatternPrecision (PrecisionNo INTEGER PRIMARY KEY AUTOINCREMENT);

CREATE TABLE Address (AddressNo INTEGER PRIMARY KEY AUTOINCREMENT, AddressVa TEXT, ParentAddressNo INTEGER);
INSERT INTO Address (AddressVa, ParentAddressNo) VALUES ('root', 0);

-- PN comes last, so that a type's own pattern wins over a proper noun at the same place.
CREATE TABLE EntityType (TypeNo INTEGER PRIMARY KEY AUTOINCREMENT, TypeVa TEXT, TypeMapping TEXT);
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Person', 'Person');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Organization', 'Organization');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Research', 'Research');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Project', 'Project');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Location', 'Location');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Date', 'Date');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('Degree', 'Degree');
INSERT INTO EntityType (TypeVa, TypeMapping) VALUES ('PN', 'PN');

-- proper nouns: capitalised words
CREATE TABLE PNPattern (TypeVa TEXT, LangVa TEXT, PatternVa TEXT);
INSERT INTO PNPattern VALUES ('PN', 'EU', '[A-Z][a-z]+(?: [A-Z][a-z]+)*');

-- CapPN true: a lower-case term that classifies a proper noun
CREATE TABLE Lexicon (TermNo INTEGER PRIMARY KEY AUTOINCREMENT, TermVa TEXT, TypeVa TEXT, CapPN BIT NOT NULL);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('sam porter', 'Person', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('alan brooke', 'Person', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('bruno keller', 'Person', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('paul castell', 'Person', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('example lab', 'Organization', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('alvoria', 'Project', 1);
INSERT INTO Lexicon (TermVa, TypeVa, CapPN) VALUES ('northbridge', 'Location', 1);

-- CapPN false: matches the text as written; CapPN true: a lower-case pattern that classifies a
-- proper noun. Research patterns do both.
CREATE TABLE Pattern (PatternNo INTEGER PRIMARY KEY AUTOINCREMENT, PatternVa TEXT, TypeVa TEXT, CapPN BIT NOT NULL);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('semantic web', 'Research', 0);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('data mining', 'Research', 0);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('machine learning', 'Research', 0);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('\d{1,2} (?:January|February|March|April|May|June|July|August|September|October|November|December) \d{4}', 'Date', 0);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('(?:PhD|MSc|BSc)', 'Degree', 0);
INSERT INTO Pattern (PatternVa, TypeVa, CapPN) VALUES ('\w+ university', 'Organization', 1);
