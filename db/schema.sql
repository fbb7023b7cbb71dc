CREATE TABLE tulajdonos (adoszam text, nav_login text, nav_jelszo text);
CREATE TABLE nav_parameter (url text, repeat_timer integer);
CREATE TABLE program_allapot (kommunikacio_kezdet timestamp, mukodes timestamp);
CREATE TABLE multiker_naplo (ido timestamp DEFAULT now(), adoszam text, uzenet text);
CREATE TABLE hibanaplo (ido timestamp DEFAULT now(), uzenet text);
CREATE TABLE szamla (id serial PRIMARY KEY, szamlaszam text, szamla_xml text, tranzakcio_azonosito text, nav_allapot text, nav_uzenet text);
CREATE TABLE partner (id serial PRIMARY KEY, nev text, adoszam text, adoszam_ervenyes boolean);

INSERT INTO tulajdonos VALUES ('12345676-2-42', 'tesztuser', 'tesztjelszo');
INSERT INTO nav_parameter VALUES ('http://localhost:8081', 300);
INSERT INTO program_allapot VALUES (NULL, NULL);
