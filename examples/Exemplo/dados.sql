-- Linhas do exemplo: nomes dos tokens do post de exemplo do README, um veículo, um ponto de referência e uma cidade
INSERT INTO tToken VALUES (33, 'IdTerminal', 1);
INSERT INTO tToken VALUES (5, 'Evento', 1);
INSERT INTO tToken VALUES (4, 'PedeLocalizacao', 1);
INSERT INTO tToken VALUES (46, 'Latitude', 1);
INSERT INTO tToken VALUES (47, 'Longitude', 1);
INSERT INTO tToken VALUES (48, 'Validade', 1);
INSERT INTO tveiculo VALUES (100, '3120');
INSERT INTO tPontoReferencia VALUES (-23.5503, -46.6339, 'Praça da Sé');
INSERT INTO tCidade VALUES (-23.5505, -46.6333, 'São Paulo', 'SP');
