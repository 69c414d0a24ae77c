-- Tables and columns that the program's SQL writes and reads (MariaDB dialect). Column types follow
-- the readers: ids are signed INT (read as Int32), results_spectrumpoint.pointval INT and wn FLOAT
-- (read with Field<Int32> and Field<float>), isbackground TINYINT(1) (read back as a Boolean and
-- parsed with bool.TryParse), analysis_analytes.xml and results_spectrumdata.spectrum BLOBs (read as
-- byte[]). results_spectrum and results_spectrumpoint are read together with SELECT *, so they share
-- no column name: the rows are grouped by the spectrum's `id`.
-- Loaded by start-mariadb.sh; every statement may run again on an existing database.

CREATE TABLE IF NOT EXISTS results_sequence (
    id             INT NOT NULL AUTO_INCREMENT,
    test_type      VARCHAR(255) NOT NULL DEFAULT '',
    target         VARCHAR(255) NOT NULL DEFAULT '',
    known_conc     VARCHAR(255) NOT NULL DEFAULT '',
    fit_conc       VARCHAR(255) NOT NULL DEFAULT '',
    cartridge_num  VARCHAR(255) NOT NULL DEFAULT '',
    date           DATETIME NULL,
    instrument_num VARCHAR(255) NOT NULL DEFAULT '',
    orc_rev        VARCHAR(255) NOT NULL DEFAULT '',
    notes          TEXT NULL,
    cal_peaks      TEXT NULL,
    PRIMARY KEY (id),
    KEY ix_sequence_cartridge (cartridge_num),
    KEY ix_sequence_date (date)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS results_sequencemetadata (
    id         INT NOT NULL AUTO_INCREMENT,
    seq_id     INT NOT NULL,
    meta_key   VARCHAR(255) NOT NULL,
    meta_value TEXT NULL,
    PRIMARY KEY (id),
    KEY ix_sequencemetadata_seq (seq_id),
    CONSTRAINT fk_sequencemetadata_seq FOREIGN KEY (seq_id) REFERENCES results_sequence (id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS results_spectrum (
    id           INT NOT NULL AUTO_INCREMENT,
    seq_id       INT NOT NULL,
    power        INT NOT NULL DEFAULT 0,
    exposure     INT NOT NULL DEFAULT 0,
    laser_t_set  FLOAT NOT NULL DEFAULT 0,
    laser_t      FLOAT NOT NULL DEFAULT 0,
    date         DATETIME NULL,
    isbackground TINYINT(1) NOT NULL DEFAULT 0,
    PRIMARY KEY (id),
    KEY ix_spectrum_seq (seq_id),
    CONSTRAINT fk_spectrum_seq FOREIGN KEY (seq_id) REFERENCES results_sequence (id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- No `id` here: SELECT * over this table and results_spectrum must leave `id` to the spectrum.
-- Points are read back in the order they were written (the order of the spectrum_id index).
CREATE TABLE IF NOT EXISTS results_spectrumpoint (
    spectrum_id INT NOT NULL,
    wn          FLOAT NOT NULL,
    pointval    INT NOT NULL,
    KEY ix_spectrumpoint_spectrum (spectrum_id),
    CONSTRAINT fk_spectrumpoint_spectrum FOREIGN KEY (spectrum_id) REFERENCES results_spectrum (id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS results_spectrummetadata (
    id          INT NOT NULL AUTO_INCREMENT,
    spectrum_id INT NOT NULL,
    meta_key    VARCHAR(255) NOT NULL,
    meta_value  TEXT NULL,
    PRIMARY KEY (id),
    KEY ix_spectrummetadata_spectrum (spectrum_id),
    CONSTRAINT fk_spectrummetadata_spectrum FOREIGN KEY (spectrum_id) REFERENCES results_spectrum (id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SpectrumData: a spectrum as the text of its point array, with the id of its background spectrum.
CREATE TABLE IF NOT EXISTS results_spectrumdata (
    spectrum_id   INT NOT NULL,
    spectrum      LONGBLOB NULL,
    background_id INT NOT NULL DEFAULT 0,
    KEY ix_spectrumdata_spectrum (spectrum_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS analysis_analytes (
    id          INT NOT NULL AUTO_INCREMENT,
    ufid        VARCHAR(255) NOT NULL DEFAULT '',
    upid        VARCHAR(255) NOT NULL DEFAULT '',
    version     VARCHAR(255) NOT NULL DEFAULT '',
    part_number VARCHAR(255) NOT NULL DEFAULT '',
    date        VARCHAR(255) NOT NULL DEFAULT '',
    name        VARCHAR(255) NOT NULL DEFAULT '',
    units       VARCHAR(255) NOT NULL DEFAULT '',
    xml         LONGBLOB NULL,
    PRIMARY KEY (id),
    KEY ix_analytes_ufid (ufid),
    KEY ix_analytes_name (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
