-- History of the UTMS module's values, one row per record that the module sends to the data server.
-- FirstPage reads SELECT * by position: keep the columns in this order.
CREATE TABLE IF NOT EXISTS `utms_history` (
  `id` INT UNSIGNED NOT NULL AUTO_INCREMENT,
  `datetime` DATETIME NOT NULL,
  `temp_min_set` FLOAT NOT NULL,
  `temp_max_set` FLOAT NOT NULL,
  `temp_t1` FLOAT NOT NULL,
  `temp_t2` FLOAT NOT NULL,
  `temp_t1_min` FLOAT NOT NULL,
  `temp_t1_max` FLOAT NOT NULL,
  `temp_t1_min_datetime` DATETIME NOT NULL,
  `temp_t1_max_datetime` DATETIME NOT NULL,
  `temp_t2_min` FLOAT NOT NULL,
  `temp_t2_max` FLOAT NOT NULL,
  `temp_t2_min_datetime` DATETIME NOT NULL,
  `temp_t2_max_datetime` DATETIME NOT NULL,
  `rele_heat_is_on` TINYINT(1) NOT NULL DEFAULT 0,
  `rele_cool_is_on` TINYINT(1) NOT NULL DEFAULT 0,
  `total_run_time` INT NOT NULL DEFAULT 0,
  `heat_run_time` INT NOT NULL DEFAULT 0,
  `cool_run_time` INT NOT NULL DEFAULT 0,
  `sn` VARCHAR(32) NOT NULL,
  `door_is_open` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `sn_datetime` (`sn`, `datetime`)
);
